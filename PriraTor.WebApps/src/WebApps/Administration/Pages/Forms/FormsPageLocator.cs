using System;
using System.Linq;
using PriraTor.WebApps.Administration.Infrastructure.Pages;

namespace PriraTor.WebApps.Administration.Pages.Forms
{
    /// <summary>
    /// Finds a forms page by its id, or by the id or alias of one of its links (then the page is
    /// seen through that link); null when nothing matches.
    /// </summary>
    public class FormsPageLocator : IPageLocator<IFormsPage>
    {
        private readonly IPageManagementService _pageManagement;

        public FormsPageLocator(IPageManagementService pageManagement)
        {
            _pageManagement = pageManagement;
        }

        public IFormsPage GetPage(string pageId)
        {
            var pages = _pageManagement.GetPages().OfType<IFormsPage>().ToList();
            var page = pages.FirstOrDefault(p => p.Id == pageId);
            if (page != null)
            {
                return page;
            }

            foreach (var candidate in pages)
            {
                var link = candidate.Links.FirstOrDefault(l =>
                    string.Equals(l.Id.ToString("D"), pageId, StringComparison.OrdinalIgnoreCase) ||
                    (!string.IsNullOrEmpty(l.Alias) && l.Alias == pageId));
                if (link != null)
                {
                    return new LinkedFormsPage(candidate, link);
                }
            }

            return null;
        }
    }
}
