/*
 * Builds the model for the page shown when a form token is in error. The model holds the page id
 * and name, the token, whether the page is linked, and a stylesheet URL for the page. A custom
 * message for the base page and token is then requested through the mediator, and its content is
 * attached as a template when one exists.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Mvc;
using PriraTor.WebApps.Administration.Pages;
using PriraTor.WebApps.Administration.Pages.Forms;
using PriraTor.WebApps.Forms.Sessions.Queries;
using WelroMex.API.Pages.Forms.CustomFormMessages.Models;
using WelroMex.MVC.Models.Shared.Page;
using WelroMex.MVC.Pages.Forms.Models;
using MediatR;

namespace WelroMex.MVC.Pages.Forms.Requests.Handlers
{
    public class TokenErrorHandler : IRequestHandler<TokenErrorRequest, TokenErrorModel>
    {
        private readonly IPageLocator<IFormsPage> _pageLocator;
        private readonly IMediator _mediator;
        private readonly UrlHelper _urlHelper;

        public TokenErrorHandler(IPageLocator<IFormsPage> pageLocator, IMediator mediator, UrlHelper urlHelper)
        {
            _pageLocator = pageLocator;
            _mediator = mediator;
            _urlHelper = urlHelper;
        }

        public async Task<TokenErrorModel> Handle(TokenErrorRequest request,
            CancellationToken cancellationToken)
        {
            var page = getPage(request);

            var errorModel = new TokenErrorModel
            {
                Page = createPageModel(page),
                Token = request.Token,
                IsEmbedded = page is ILinkedFormsPage,
                CssUrl = _urlHelper.Action("GenerateCss", "DFA", new { page.Id })
            };

            // The message is looked up by the base page's id, so a linked page uses its base
            // page's message.
            var messageResponse = await _mediator.Send(new GetTokenErrorMessageRequest(page.GetBasePage().Id, request.Token));

            // Without a custom message, HasTemplate and TemplateContent keep their defaults.
            if (messageResponse.HasMessage)
            {
                errorModel.HasTemplate = messageResponse.HasMessage;
                errorModel.TemplateContent = messageResponse.Content;
            }
            return errorModel;
        }

        private Task<string> getToken(IFormsPage page, Guid savedId)
        {
            return _mediator.Send(new TokenForFormQuery(savedId));
        }

        private PageModel createPageModel(IFormsPage page)
        {
            return new PageModel()
            {
                Id = page.Id,
                Name = page.Name
            };
        }

        private IFormsPage getPage(TokenErrorRequest request)
        {
            return _pageLocator.GetPage(request.FormId);
        }
    }
}
