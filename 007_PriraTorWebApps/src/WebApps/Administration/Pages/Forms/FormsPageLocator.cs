namespace PriraTor.WebApps.Administration.Pages.Forms
{
    /// <summary>
    /// Finds a forms page among the managed pages; null when the id names no forms page.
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
            return _pageManagement.GetPage<IFormsPage>(pageId);
        }
    }
}
