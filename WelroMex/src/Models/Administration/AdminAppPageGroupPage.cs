/*
 * Builds a flat admin entry for one app page by copying its Name and Id and storing its PageType
 * as the enum member's name, so PageType.FUA becomes "FUA"; Enum.GetName gives null for an
 * undefined value, and the parameterless constructor leaves all three properties null.
 */
using PriraTor.WebApps.Administration.Infrastructure.Models.Pages;
using PriraTor.WebApps.Administration.Infrastructure.Pages;

namespace WelroMex.Models.Administration
{
    public class AdminAppPageGroupPage
    {
        public string Name { get; set; }

        public string Identifier { get; set; }

        public string Type { get; set; }

        public AdminAppPageGroupPage(IAppPage appPage)
        {
            this.Name = appPage.Name;
            this.Identifier = appPage.Id;
            this.Type = System.Enum.GetName(typeof(PageType), appPage.PageType);
        }

        public AdminAppPageGroupPage()
        {
        }
    }
}
