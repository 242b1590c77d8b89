/*
 * Holds the current app page in a settable property that page contexts share.
 */
namespace WelroMex.New_Business.Contexts.Pages
{
    using Models.Settings.AppPages;

    [ContextObject]
    internal class AppPageContext : IAppPageContext
    {
        public WelroMex.Models.Settings.AppPages.IAppPage Page { get; set; }
    }
}
