/*
 * Applies a decision to a form. The form is loaded by id and its page fetched, and the user must
 * hold the forms permission on that page before anything changes. The action value posted in the
 * request form selects approve, reject, delete or cancel. Each of the first three sends its own
 * command through the mediator, cancel sends none, and all four end with the same response, which
 * redirects to the page's forms list in the single page application. A missing form yields the
 * NotFound response instead of an exception, while a failed permission check throws.
 */
using System;
using System.Collections.Generic;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Mvc;
using PriraTor.WebApps.Administration.Fields;
using PriraTor.WebApps.Administration.Pages;
using PriraTor.WebApps.Administration.Pages.Forms;
using PriraTor.WebApps.Authorization.Contracts.Pages.Forms;
using PriraTor.WebApps.Forms.Commands;
using PriraTor.WebApps.Forms.Forms;
using PriraTor.WebApps.Forms.Queries;
using PriraTor.WebApps.Metadata;
using PriraTor.WebApps.Metadata.Values;
using PriraTor.WebApps.Util.Encoding;
using WelroMex.MVC.Shared.Fields;
using WelroMex.MVC.Vue;
using MediatR;
using Serilog;
using PriraTor.WebApps.Authorization;
using WelroMex.MVC.Forms.Requests;

namespace WelroMex.API.Pages.Forms.Requests.Handlers
{
    public class ApproveFormRequestHandler : IRequestHandler<ApproveFormRequest, ApproveFormResponse>
    {
        private readonly ILogger _logger = Log.ForContext<ApproveFormRequestHandler>();
        private readonly IFormStorageRepository _formStorage;
        private readonly IMediator _mediator;
        private readonly IPageManagementService _pageManagement;
        private readonly IPermissionsService _authz;
        private readonly IPrincipal _user;
        private readonly UrlHelper _url;
        private readonly IFormMetadataFactory _metadataFactory;
        private readonly EncodingHelper _encoding;

        public ApproveFormRequestHandler(
            IPermissionsService authz,
            IPrincipal user,
            IPageManagementService pageManagement,
            IMediator mediator,
            IFormStorageRepository formStorage,
            UrlHelper url,
            IFormMetadataFactory metadataFactory,
            EncodingHelper encoding
        )
        {
            _authz = authz;
            _user = user;
            _pageManagement = pageManagement;
            _mediator = mediator;
            _formStorage = formStorage;
            _url = url;
            _metadataFactory = metadataFactory;
            _encoding = encoding;
        }

        public async Task<ApproveFormResponse> Handle(
            ApproveFormRequest request,
            CancellationToken cancellationToken
        )
        {
            var form = await getForm(request.FormId, cancellationToken);

            if (form is null)
            {
                _logger.Debug("Form {formId}, not found", request.FormId);
                return ApproveFormResponse.NotFound;
            }

            // The page comes from the form's own PageId, so the permission check applies to the
            // page the form belongs to.
            var page = _pageManagement.GetPage<IFormsPage>(form.PageId);
            guard(page.Id);

            // Read from the posted NameValueCollection under ApproveFormRequest.ActionKey; a
            // missing key gives null, which is logged as "none".
            string actionString = getFormAction(request);
            
            _logger.Verbose("Form Action: {actionString}", actionString ?? "none");
 
            switch (actionString)
            {
                case "approve":
                    return await approveForm(form, page, request, cancellationToken);
                case "reject":
                    return await rejectForm(form, page, request, cancellationToken);
                case "delete":
                    return await deleteForm(form, page, request, cancellationToken);
                case "cancel":
                    return await cancelApproval(form, page, request);
                default:
                    // Null, or any value other than the four actions, ends here after the
                    // permission check, with nothing changed.
                    throw new ArgumentOutOfRangeException();
            }
        }
        
        private async Task<ApproveFormResponse> deleteForm(
            Form form,
            IFormsPage page,
            ApproveFormRequest request,
            CancellationToken cancellationToken
        )
        {
            // The form record is removed by the command first and its stored data second; if the
            // command throws, the stored copy stays in place.
            await _mediator.Send(new DeleteFormCommand(form.Id), cancellationToken);
            await _formStorage.DeleteForm(form.Id, cancellationToken);

            return getCompletedResponse(request, page);

        }
        private Task<ApproveFormResponse> cancelApproval(Form form, IFormsPage page, ApproveFormRequest request)
        {
            // Cancel changes nothing and only returns the redirect, wrapped in a completed task to
            // match the other branches.
            return Task.FromResult(getCompletedResponse(request, page));
        }

        private async Task<ApproveFormResponse> rejectForm(
            Form form,
            IFormsPage page,
            ApproveFormRequest request,
            CancellationToken cancellationToken
        )
        {
            // The posted values are turned into metadata against the page's fields so that the
            // rejection comment can be read from them.
            var metadata = await getMetadata(page.Fields, request.Form, cancellationToken);
            
            // The comment is the value of the reject.comments item when that item is a
            // SingleMetadataItem; otherwise the as cast gives null and the command carries no
            // comment. The current user's name is recorded with the rejection.
            await _mediator.Send(new RejectFormCommand(form.Id, _user.Identity.Name)
            {
                Comment = (metadata["reject.comments"] as SingleMetadataItem)?.Value
            }, cancellationToken);

            return getCompletedResponse(request, page);
        }

        private ApproveFormResponse getCompletedResponse(ApproveFormRequest request, IFormsPage page)
        {
            // The target route, the page's forms list with pageId filled in, is serialised to JSON
            // and Base64-encoded so it travels as one goTo value to the Home controller's
            // SinglePageApplication action.
            var encodedRoute = _encoding.ToBase64(RouteBuilder.Instance
                .Named("pages/forms/forms")
                .WithParameter("pageId", page.Id)
                .Build()
                .AsJson()
            );

            return new ApproveFormResponse
            {
                FormId = request.FormId,
                RedirectUrl = _url.Action("SinglePageApplication", "Home", new {goTo = encodedRoute})
            };
        }

        private async Task<ApproveFormResponse> approveForm(
            Form form, 
            IFormsPage page, 
            ApproveFormRequest request, 
            CancellationToken cancellationToken)
        {
            // Metadata is built from the posted values before approval; if building it throws, no
            // approval command is sent.
            await update(form, page, request.Form, cancellationToken);
            await _mediator.Send(new ApproveFormCommand(form.Id, _user.Identity.Name), cancellationToken);
            
            return getCompletedResponse(request, page);
        }

        private async Task update(Form form, IFormsPage page, System.Collections.Specialized.NameValueCollection requestForm, CancellationToken cancellationToken)
        {
            var _ = await getMetadata(page.Fields, requestForm, cancellationToken);
        }

        private Task<IMetadataCollection> getMetadata(IEnumerable<Field> pageFields, System.Collections.Specialized.NameValueCollection requestForm, CancellationToken cancellationToken)
        {
            // Shared by approve and reject, so both read the posted values against the same page
            // fields.
            return _metadataFactory.From(requestForm, pageFields, cancellationToken, true);
        }

        private static string getFormAction(ApproveFormRequest message)
        {
            return message.Form[ApproveFormRequest.ActionKey];
        }

        private async Task<Form> getForm(Guid formId, CancellationToken cancellationToken)
        {
            // A null Form from the query is turned by Handle into ApproveFormResponse.NotFound.
            return (await _mediator.Send(new FormQuery(formId), cancellationToken)).Form;
        }
        
        private void guard(string pageId)
        {
            // Checks the create operation on the page's forms resource. Success returns at once;
            // failure is logged with the user and the page before throwing.
            if (_authz.Authorize(_user, FormsResource.ForPage(pageId), "http://webapps.prirator.com/authorization/operations/forms/page#create")) return;
            _logger.Debug(
                "User {userId} has no privileges to approve forms for page {pageId}",
                _user.Identity.Name,
                pageId
            );

            // A refusal here surfaces as UnauthorizedAccessException, not the
            // HttpResponseException thrown by the other guards shown.
            throw new System.UnauthorizedAccessException();
        }
    }
}
