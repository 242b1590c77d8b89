/*
 * Wraps the AuthorisedToSubmitAction factory delegate, so callers create that action from a page
 * id through a single method.
 */
using WelroMex.WebAPI.Actions.Page;

namespace WelroMex.WebAPI.Actions
{
    public class PageActionFactory
    {
        private readonly AuthorisedToSubmitAction.Factory _authorisedToSubmitActionFactory;

        public PageActionFactory(AuthorisedToSubmitAction.Factory authorisedToSubmitActionFactory)
        {
            _authorisedToSubmitActionFactory = authorisedToSubmitActionFactory;
        }

        public AuthorisedToSubmitAction AuthorisedToSubmit(string pageId) =>
            _authorisedToSubmitActionFactory.Invoke(pageId);
    }
}
