/*
 * Model for rendering a page's fields partial; the constructor sets the page id and starts with an
 * empty, non-null field sequence.
 */
using System.Linq;

namespace WelroMex.Models.Administration
{
    public class AdminRenderFieldsPartialModel
    {
        public AdminRenderFieldsPartialModel(string pageId)
        {
            PageId = pageId;
            AvailableField = Enumerable.Empty<AvailableFieldModel>();
        }

        public string PageId { get; set; }

        public System.Collections.Generic.IEnumerable<AvailableFieldModel> AvailableField { get; set; }

        public bool PageHasSummary { get; set; }
    }
}
