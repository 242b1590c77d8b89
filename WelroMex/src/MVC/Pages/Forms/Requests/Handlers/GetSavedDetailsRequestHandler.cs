/*
 * Builds the model for the page shown after a form is saved. Handle looks up the forms page by
 * FormId, then, when SavedId parses as a GUID, polls for the saved form's token, adds a CSS URL
 * for the page and copies in the save message fetched through the mediator for the page's base
 * page. When SavedId is not a GUID it returns only the page's id and name and the embedded flag.
 * Its three injected collaborators are only read after construction.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Mvc;
using PriraTor.WebApps.Administration.Pages;
using PriraTor.WebApps.Administration.Pages.Forms;
using PriraTor.WebApps.Forms.Sessions.Queries;
using WelroMex.API.Pages.Forms.CustomFormMessages.Models;
using WelroMex.MVC.Controllers;
using WelroMex.MVC.Models.Shared.Page;
using WelroMex.MVC.Pages.Forms.Models;
using MediatR;
using WelroMex.Util.Polly;

namespace WelroMex.MVC.Pages.Forms.Requests.Handlers
{
    public class GetSavedDetailsRequestHandler : IRequestHandler<GetSavedDetailsRequest, SavedModel>
    {
        private readonly IPageLocator<IFormsPage> _pageLocator;
        private readonly IMediator _mediator;
        private readonly UrlHelper _urlHelper;

        public GetSavedDetailsRequestHandler(IPageLocator<IFormsPage> pageLocator, IMediator mediator, UrlHelper urlHelper)
        {
            _pageLocator = pageLocator;
            _mediator = mediator;
            _urlHelper = urlHelper;
        }

        public async Task<SavedModel> Handle(GetSavedDetailsRequest request, CancellationToken cancellationToken)
        {
            var page = getPage(request);
            Guid savedId;
            // An empty or malformed SavedId skips the token lookup and the save message, so Token,
            // CssUrl, HasTemplate and TemplateContent keep their defaults.
            if (!Guid.TryParse(request.SavedId, out savedId))
                return new SavedModel
                {
                    Page = createPageModel(page),
                    IsEmbedded = page is ILinkedFormsPage,
                };

            var token = await getToken(page, savedId, cancellationToken);

            // Only a null token ends the request here, with an exception instead of a model.
            if (token == null) throw new InvalidOperationException($"Token for form could not be found");
            
            var saved = new SavedModel
            {
                Page = createPageModel(page),
                Token = token,
                IsEmbedded = page is ILinkedFormsPage,
                CssUrl = _urlHelper.Action(nameof(DFAController.GenerateCss), "DFA", new {id = page.Id}),
            };

            // The lookup is keyed by the id from page.GetBasePage(), not page.Id, together with
            // the token and the saved id.
            var saveMessage = await _mediator.Send(new GetSaveMessageRequest(
                page.GetBasePage().Id,
                token:token,
                saveId:savedId
            ), cancellationToken);

            // HasTemplate is only assigned when the message exists, so otherwise it keeps the
            // model's default; TemplateContent is copied either way.
            if (saveMessage.HasMessage) saved.HasTemplate = saveMessage.HasMessage;
            saved.TemplateContent = saveMessage.Content;
            return saved;
        }

        /// <summary>
        /// The read model takes the saved form's token from the bus, which may not have brought it yet.
        /// </summary>
        private Task<string> getToken(IFormsPage page, Guid savedId, CancellationToken cancellationToken)
        {
            // The arguments re-send the token query while its answer is null or empty, wait i *
            // 100 ms before attempt i (100, 200, 300 ms and so on), allow 30 seconds in all and
            // pass the caller's cancellation token through.
            return PollyHelpers.PollWithTimeout(
                token => _mediator.Send(new TokenForFormQuery(savedId), token),
                string.IsNullOrEmpty,
                TimeSpan.FromSeconds(30),
                i => TimeSpan.FromMilliseconds(i * 100),
                cancellationToken);
        }

        private PageModel createPageModel(IFormsPage page)
        {
            return new PageModel
            {
                Id = page.Id,
                Name = page.Name,
            };
        }

        private IFormsPage getPage(GetSavedDetailsRequest request)
        {
            return _pageLocator.GetPage(request.FormId);
        }
    }
}
