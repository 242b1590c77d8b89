/*
 * Builds the response model shown after a form on a forms page has been submitted. It looks up the
 * page by id. With no submission id it returns a bare model. Otherwise it parses the id, loads the
 * submission through the mediator, and checks that the submission belongs to the page's base page.
 * It also checks that the caller may view it, unless the page is a public linked page. It then
 * fills a downloadable model. If a success.html template exists for the base page, the template is
 * run through a filter helper seeded with the page name, action URLs and form metadata, giving
 * TemplateContent.
 */
using System;
using System.IO.Abstractions;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Mvc;
using PriraTor.WebApps.Administration.Pages;
using PriraTor.WebApps.Administration.Pages.Forms;
using PriraTor.WebApps.Authorization;
using PriraTor.WebApps.Authorization.Contracts.Pages.Forms;
using PriraTor.WebApps.Forms.Forms;
using PriraTor.WebApps.Forms.Submissions.Queries;
using PriraTor.WebApps.Util.Filter;
using PriraTor.WebApps.Util.Filter.Data;
using PriraTor.WebApps.Util.Filter.Runtime;
using WelroMex.MVC.Controllers;
using WelroMex.MVC.Models.Shared.Page;
using WelroMex.MVC.Pages.Forms.Models;
using MediatR;

namespace WelroMex.MVC.Pages.Forms.Requests.Handlers
{
    public class SubmittedRequestHandler : IRequestHandler<SubmittedRequest, SubmittedResponse>
    {
        private readonly IPageLocator<IFormsPage> _pageLocator;
        private readonly IPermissionsService _authz;
        private readonly IMediator _mediator;
        private readonly UrlHelper _urlHelper;
        private readonly IFileSystem _filesystem;
        private readonly IFormStorageRepository _formStorage;

        public SubmittedRequestHandler(IPageLocator<IFormsPage> pageLocator, IPermissionsService authz, IMediator mediator, UrlHelper urlHelper, IFileSystem filesystem, IFormStorageRepository formStorage)
        {
            _pageLocator = pageLocator;
            _authz = authz;
            _mediator = mediator;
            _urlHelper = urlHelper;
            _filesystem = filesystem;
            _formStorage = formStorage;
        }

        public async Task<SubmittedResponse> Handle(SubmittedRequest request, CancellationToken cancellationToken)
        {
            var page = _pageLocator.GetPage(request.PageId);
            // An unknown page yields a null response instead of an exception.
            if (page == null) return null;

            // A model without a submission has no token, is not downloadable, and leaves
            // HasTemplate and TemplateContent unset.
            if (request.SubmissionId == null)
            {
                return new SubmittedResponse
                {
                    Token = null,
                    Page = getPageModel(page),
                    SubmissionId = null,
                    Downloadable = false,
                    IsEmbedded = page is ILinkedFormsPage,
                };
            }
            
            Guid submissionId;
            // A malformed id such as "abc" also returns null, the same as not found.
            if (!Guid.TryParse(request.SubmissionId, out submissionId)) return null;

            var submission = await getSubmission(page, submissionId, cancellationToken);
            // The comparison uses the base page id, so a linked page accepts submissions stored
            // against its base page. A mismatch is reported as null, not as a denial.
            if (submission == null || submission.Form.PageId != page.GetBasePage().Id) return null;
            // Only a linked page whose link is public skips the check. A failed check throws,
            // unlike the earlier null returns.
            if (!(page is ILinkedFormsPage linked && linked.Link.IsPublic)
                && !_authz.Authorize(request.User, FormsResource.ForPage(submission.Form.PageId), Operations.Forms.Page.View))
                throw new UnauthorizedAccessException();
            var model = new SubmittedResponse
            {
                Token = submission.Form.Token,
                Page = getPageModel(page),
                SubmissionId = submissionId.ToString(),
                Downloadable = true,
                IsEmbedded = page is ILinkedFormsPage,
                CssUrl = _urlHelper.Action(nameof(DFAController.GenerateCss), "DFA"
                    , new {id = page.Id}),
            };

            // Mutates the model in place, setting HasTemplate and, when a template exists,
            // TemplateContent.
            await buildSuccessMessage(page, submission, model, cancellationToken);
            return model;
        }

        private async Task buildSuccessMessage(IFormsPage page, ISubmission submission, SubmittedResponse model, CancellationToken cancellationToken)
        {
            // The path is keyed by the base page id, so every linked page shares its base page's
            // template.
            var templateFile = _filesystem.FileInfo.FromFileName(_filesystem.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, $"App_Data/Templates/Forms/{page.GetBasePage().Id}/success.html"));
            if (!templateFile.Exists)
            {
                model.HasTemplate = false;
                return;
            }

            model.HasTemplate = true;
            // The stored form is fetched only when a template exists, because it is needed solely
            // for its metadata.
            var form = await _formStorage.GetForm(submission.Form.Id, cancellationToken);
            var filterHelper = buildFilterHelper(page, submission, form);
            using (var fs = templateFile.OpenRead())
            using (var sr = new System.IO.StreamReader(fs))
            {
                // The whole template is read into memory and then processed asynchronously.
                model.TemplateContent =
                    await filterHelper.Process(await sr.ReadToEndAsync());
            }
        }

        private FilterHelper buildFilterHelper(IFormsPage page, ISubmission submission, IForm form)
        {
            // The URLs use page.Id, which for a linked page is the linked page itself rather than
            // the base page.
            var startOverUrl = _urlHelper.Action(nameof(DFAController.Generate), "DFA",
                new {id = page.Id});

            var downloadFormUrl = _urlHelper.Action(nameof(DFAController.DownloadForm), "DFA",
                new {id = page.Id, submissionId = submission.Id});

            // The template can refer to pageName, startOverUrl and downloadForm, alongside members
            // added from the form metadata.
            var builder = new FilterContextBuilderFactory().Default();
            builder.AddMember(new FilterPrimitive<string>("pageName", page.Name));
            builder.AddMember(new FilterPrimitive<string>("startOverUrl", startOverUrl));
            builder.AddMember(new FilterPrimitive<string>("downloadForm", downloadFormUrl));
            builder.AddMetadata(form.Metadata);
            return new FilterHelper(builder.Build());
        }

        private PageModel getPageModel(IFormsPage page)
        {
            return new PageModel
            {
                Id = page.Id,
                Name = page.Name,
            };
        }

        private async Task<ISubmission> getSubmission(IFormsPage page, Guid submissionId, CancellationToken cancellationToken)
        {
           // The page argument is not used. Ownership is checked by the caller.
           return await _mediator.Send(new SubmissionQuery(submissionId), cancellationToken);
        }
    }
}
