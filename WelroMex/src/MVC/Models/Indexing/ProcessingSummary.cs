/*
 * Processing items for a page and queue; Page and Queue are created on construction, so they start
 * non-null.
 */
using WelroMex.Models.RIA;

namespace WelroMex.MVC.Models.Indexing
{
    public class ProcessingSummary
    {
        public ProcessingSummaryItemModel[] Items { get; set; }
        public PageModel Page { get; set; } = new PageModel();
        public QueueModel Queue { get; set; } = new QueueModel();
    }
}
