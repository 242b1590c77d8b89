using PriraTor.WebApps.Administration.Infrastructure.Models.Pages;
using PriraTor.WebApps.Administration.Pages;

namespace PriraTor.WebApps.Administration.Infrastructure.Pages
{
    /// <summary>
    /// A page seen through its stored settings model.
    /// </summary>
    public abstract class LegacyPage : IPage
    {
        protected LegacyPage(IAppPage page)
        {
            Page = page;
        }

        public IAppPage Page { get; }

        public string Id => Page.Id;

        public string Name => Page.Name;

        public string Description => Page.Description;

        public bool Enabled => Page.Enabled;

        public bool Hidden => Page.MenuItemHidden;
    }

    /// <summary>
    /// A stored page of a kind that has no page interface (web scanner pages, for example).
    /// </summary>
    public class UnknownPage : LegacyPage
    {
        public UnknownPage(IAppPage page) : base(page)
        {
        }
    }
}
