/*
 * Projects an app page into one row of the admin page list: the constructor copies PageName,
 * UrlName, Description and Enabled, and stores the PageType as its enum member name.
 */
using PriraTor.WebApps.Administration.Infrastructure.Models.Pages;
using PriraTor.WebApps.Administration.Infrastructure.Pages;

namespace WelroMex.Models.Administration
{
    public class AdminAppPageListItemModel
    {
        private readonly IAppPage p;

        public AdminAppPageListItemModel(IAppPage page)
        {
            this.Name = page.PageName;
            this.Id = page.UrlName;
            this.Description = page.Description;
            this.Type = System.Enum.GetName(typeof(PageType), page.PageType);
            this.Enabled = page.Enabled;
        }

        public string Id { get; set; }

        public string Name { get; set; }

        public string Type { get; set; }

        public bool Enabled { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// The edit, move, toggle and export strings are not set by the constructor and stay null
        /// until the caller assigns them.
        /// </summary>
        public string EditPageAction { get; set; }

        public string MoveUpAction { get; set; }

        public string MoveDownAction { get; set; }

        public string EnableToggle { get; set; }
        
        public string PageExportLink { get; set; }
    }
}
