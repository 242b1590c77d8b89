namespace PriraTor.WebApps.Administration.Pages.Forms
{
    /// <summary>
    /// A forms page reached through one of its links: the page as seen through that link.
    /// </summary>
    public interface ILinkedFormsPage : IFormsPage
    {
        IFormLink Link { get; }

        IFormsPage BasePage { get; }
    }

    public static class FormsPageExtensions
    {
        /// <summary>
        /// The forms page itself, also when it is reached through a link.
        /// </summary>
        public static IFormsPage GetBasePage(this IFormsPage page)
        {
            return page is ILinkedFormsPage linked ? linked.BasePage : page;
        }
    }
}
