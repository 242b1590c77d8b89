/*
 * Presents the shared page context's page as a DFA page, reading and writing through the wrapped
 * context so that both views always refer to the same page.
 */
namespace WelroMex.New_Business.Contexts.Pages.DFA
{
    using Models.Settings.AppPages;

    [ContextObject]
    public class ProcessCommandContext : IProcessCommandContext
    {
        private readonly IAppPageContext _pageContext;

        public ProcessCommandContext(IAppPageContext pageContext)
        {
            _pageContext = pageContext;
        }

        public IDFAPage Page
        {
            get
            {
                // The cast throws InvalidCastException if the stored page is not an IDFAPage; a
                // null page comes back as null.
                return (IDFAPage) _pageContext.Page;
            }
            set { _pageContext.Page = value; }
        }
    }
}
