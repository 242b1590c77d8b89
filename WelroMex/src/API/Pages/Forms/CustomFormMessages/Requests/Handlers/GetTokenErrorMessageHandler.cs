/*
 * Renders a page's token-error message. It looks up the page and, when the page's tokenError.html
 * template exists, fetches the raw text through MediatR. It then runs that text through a filter
 * that knows only the page name and the save token. Unlike the save-message handler, it loads no
 * form data or metadata.
 */
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Mvc;
using PriraTor.WebApps.Administration;
using PriraTor.WebApps.Administration.Pages;
using PriraTor.WebApps.Administration.Pages.Forms;
using PriraTor.WebApps.Forms.Sessions;
using PriraTor.WebApps.Forms.Submissions;
using PriraTor.WebApps.Util.Filter;
using PriraTor.WebApps.Util.Filter.Data;
using PriraTor.WebApps.Util.Filter.Runtime;
using WelroMex.Administration;
using WelroMex.API.Pages.Forms.CustomFormMessages.Models;
using WelroMex.MVC.Helpers;
using MediatR;
using System.IO.Abstractions;


namespace WelroMex.API.Pages.Forms.CustomFormMessages.Requests.Handlers
{
    public class GetTokenErrorMessageHandler : IRequestHandler<GetTokenErrorMessageRequest, GetTokenErrorMessageResponse>
    {
        private readonly IFileSystem _filesystem;
        private readonly UrlHelper _urlHelper;
        private readonly IPageLocator<IFormsPage> _pageLocator;
        private readonly ISubmissionService _submissionService;
        private readonly ISessionService _sessionService;
        private readonly IMediator _mediator;

        public GetTokenErrorMessageHandler(IFileSystem filesystem
            , UrlHelper urlHelper
            , IPageLocator<IFormsPage> pageLocator
            , ISessionService sessionService
            , IMediator mediator)
        {
            _filesystem = filesystem;
            _urlHelper = urlHelper;
            _pageLocator = pageLocator;
            _sessionService = sessionService;
            _mediator = mediator;
        }

        public async Task<GetTokenErrorMessageResponse> Handle(GetTokenErrorMessageRequest request, CancellationToken cancellationToken)
        {
            // The page is looked up first, and its Id, not the raw request id, names the template
            // folder and the content request.
            var page = getPage(request.PageId);
            var helper = new PathResolverHelper();
            var filename = helper.Resolve($"~/App_Data/Templates/Forms/{page.Id}/tokenError.html");

            // HasMessage starts as the file-existence result; when it is false the method returns
            // empty Content without building a filter.
            var response = new GetTokenErrorMessageResponse()
            {
                HasMessage = File.Exists(filename),
                Content = ""
            };

            if (response.HasMessage)
            {
                var generateUrl = _urlHelper.Action("Generate", "DFA",
                    new { id = request.PageId, token = request.SaveToken });
                var startOverUrl = _urlHelper.Action("Generate", "DFA", new { id = page.Id });

                // Only pageName and saveToken are available to the template here; for example, a
                // page named Intake with token t9 gives the filter exactly those two values.
                var filterBuilder = new FilterContextBuilderFactory().Default();
                filterBuilder.AddMember(new FilterPrimitive<string>(
                    "pageName", page.Name));
                filterBuilder.AddMember(new FilterPrimitive<string>(
                    "saveToken", request.SaveToken));
                var filter = new FilterHelper(filterBuilder.Build());

                // The content handler resolves tokenError.html again from page.Id and returns its
                // raw text.
                var contentRequest = new GetTokenErrorMessageContentRequest(page.Id);
                var contentResponse = await _mediator.Send(contentRequest);
                response.Content = await filter.Process(contentResponse.Content);
                // A template that renders to empty text sets HasMessage back to false.
                response.HasMessage = !string.IsNullOrEmpty(response.Content);
            }

            return response;
        }

        /// <summary>
        /// Resolves the page through the injected locator.
        /// </summary>
        private IFormsPage getPage(string pageId)
        {
            return _pageLocator.GetPage(pageId);
        }
    }
}
