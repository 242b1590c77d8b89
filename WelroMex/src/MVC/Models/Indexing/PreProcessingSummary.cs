/*
 * A set of preprocessing items with a total count and a manage flag. Page and Queue are created on
 * construction, so they start non-null.
 */
using System.Collections.Generic;
using WelroMex.Models.RIA;

namespace WelroMex.MVC.Models.Indexing
{
    public class PreProcessingSummary
    {
        public IEnumerable<PreProcessingItem> Items { get; set; }
        public long Total { get; set; }
        public bool CanManage { get; set; }
        public PageModel Page { get; set; } = new PageModel();
        public QueueModel Queue { get; set; } = new QueueModel();
    }
}
