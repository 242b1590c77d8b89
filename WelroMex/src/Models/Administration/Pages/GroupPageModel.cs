using PriraTor.WebApps.Administration.Infrastructure.Models.Pages;

namespace WelroMex.Models.Administration.Pages
{
    /// <summary>
    /// A page as listed in a group: its id, name and kind.
    /// </summary>
    public class GroupPageModel
    {
        public GroupPageModel()
        {
        }

        public GroupPageModel(IAppPage page)
        {
            Identifier = page.Id;
            Name = page.Name;
            Type = page.PageType.ToString();
        }

        public string Identifier { get; set; }

        public string Name { get; set; }

        public string Type { get; set; }
    }
}
