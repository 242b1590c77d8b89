/*
 * Guards ProcessCommand before it is handled. It resolves the target page by URL name, places it
 * in the shared page context and then checks the current user's access. A missing page, or one
 * that is not a DFA page, ends in AppPageNotFoundException, and a refused user gets a
 * SecurityException.
 */
using WelroMex.New_Business.Contexts.Core;
using WelroMex.New_Business.Contexts.Pages;
using WelroMex.Interfaces.Services;
using WelroMex.Models.Settings.AppPages;
using WelroMex.New_Core.Mediator;
using WelroMex.New_Pages.Extensions;
using MediatR;
using Serilog;
using System.Linq;
using System.Security.Principal;
using System.Threading.Tasks;
using WelroMex.New_Application.Resources.AppPages;
using WelroMex.New_Business.Services;

namespace WelroMex.New_Business.Commands.Pages.DFA
{
    public class ProcessCommandSecurityValidator : SecurityValidator<ProcessCommand>
    {
        private readonly IPageService _pageService;
        private readonly IAppPageContext _pageContext;
        public ProcessCommandSecurityValidator(ILogger logger, IPrincipal user, IPageService pageService, IAppPageContext pageContext) : base(logger, user)
        {
            _pageService = pageService;
            _pageContext = pageContext;
        }

        protected override Task TestSecurity(ProcessCommand request, IPrincipal user)
        {
            Logger.Debug("Checking if page exists");
            // SingleOrDefault throws if two pages share the URL name.
            var page = _pageService.GetPages().SingleOrDefault(appPage => appPage.UrlName == request.PageId);
            if (page == null)
            {
                Logger.Debug("Page not found");
                throw new AppPageNotFoundException(request.PageId);
            }

            // The context is set before the access check, so it holds the page even when the user
            // is refused afterwards.
            _pageContext.Page = page as IDFAPage ?? throw new AppPageNotFoundException(request.PageId);
            Logger.Debug("Checking if user can access page");

            if (page.UserCanAccess(user))
            {
                return Unit.Task;
            }

            Logger.Debug("User cannot access page. Throwing...");
            throw new System.Security.SecurityException();
        }
    }
}
