/*
 * Builds the response for reviewing a submitted form. Handle loads the form through the mediator,
 * checks that the current user may work with the form's page, and only then resolves the page and
 * assembles the session, page, form and review parts. The session part creates a session from the
 * form, maps the page's fields into metadata fields, and fills in upload URLs, file names and the
 * payment provider. It also adds the page's sections and four fixed submit actions. The field
 * mapper, URL helper and mediator are shared by these builders.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Web.Mvc;
using PriraTor.WebApps.Administration.Fields;
using PriraTor.WebApps.Administration.Pages;
using PriraTor.WebApps.Administration.Pages.Forms;
using PriraTor.WebApps.Authorization;
using PriraTor.WebApps.Authorization.Contracts.Pages.Forms;
using PriraTor.WebApps.Forms.Forms;
using PriraTor.WebApps.Forms.Queries;
using PriraTor.WebApps.Forms.Sessions;
using PriraTor.WebApps.Forms.Sessions.Queries;
using PriraTor.WebApps.Forms.Submissions.Queries;
using PriraTor.WebApps.Util.Enumerable;
using PriraTor.WebApps.Util.Filter;
using WelroMex.Models.Shared;
using WelroMex.MVC.Controllers;
using WelroMex.MVC.Forms.Fields.Vue;
using WelroMex.MVC.Forms.Requests;
using WelroMex.MVC.Models.Shared.Page;
using WelroMex.MVC.Pages.Forms.Models;
using WelroMex.MVC.Shared.Fields;
using MediatR;
using Serilog;

namespace WelroMex.MVC.Pages.Forms.Requests.Handlers
{
    public class ReviewFormRequestHandler : IRequestHandler<ReviewFormRequest, ReviewFormResponse>
    {
        private readonly IPermissionsService _authz;
        private readonly IPrincipal _user;
        private readonly MediatR.IMediator _mediator;
        private readonly IPageManagementService _pageManagement;
        private readonly UrlHelper _urlHelper;
        private readonly IMetadataToFieldMapper _imfMapper;
        private readonly IFormStorageRepository _formRepository;
        private readonly VuePaymentProviderFactory _vuePaymentProviderFactory;
        private readonly ISessionService _sessionService;
        /// <summary>
        /// A logger tagged with this handler's type, used only while preparing the payment field.
        /// </summary>
        private readonly ILogger _logger = Log.ForContext<ReviewFormRequestHandler>();

        public ReviewFormRequestHandler(IPermissionsService authz, IPrincipal user, IMediator mediator, IPageManagementService pageManagement, IMetadataToFieldMapper imfMapper, UrlHelper urlHelper, IFormStorageRepository formRepository, VuePaymentProviderFactory vuePaymentProviderFactory, ISessionService sessionService)
        {
            _authz = authz;
            _user = user;
            _mediator = mediator;
            _pageManagement = pageManagement;
            _imfMapper = imfMapper;
            _urlHelper = urlHelper;
            _formRepository = formRepository;
            _vuePaymentProviderFactory = vuePaymentProviderFactory;
            _sessionService = sessionService;
        }

        public async Task<ReviewFormResponse> Handle(ReviewFormRequest request,
            CancellationToken cancellationToken)
        {
            // The form is loaded first because the permission check needs its PageId.
            var queryResult = await _mediator.Send(new FormQuery(request.FormId), cancellationToken);
            var form = queryResult.Form;
            
            // Runs before the page lookup and the session creation, so a user without permission
            // gets the 404 before any session exists.
            guard(request, form);
            var page = _pageManagement.GetPage<IFormsPage>(form.PageId);
            await _formRepository.GetForm(form.Id, cancellationToken);

            // Initializer expressions run in the order written, so the session is built and
            // awaited before the page, form and review parts.
            return new ReviewFormResponse
            {
                Session = await buildSession(form, page, cancellationToken),
                Page = buildPage(page),
                Form = await buildForm(form, cancellationToken),
                Review = buildReview(),
            };

        }

        private ReviewModel buildReview()
        {
            return new ReviewModel
            {
                
            };
        }

        private async Task<FormModel> buildForm(Form form, CancellationToken cancellationToken)
        {
            ISubmission submission = null;
            // Only forms with a SubmissionId query a submission; with no id, or a null result, the
            // timestamp falls back to the current UTC time.
            if (form.SubmissionId.HasValue)
                submission = await _mediator.Send(new SubmissionQuery(form.SubmissionId.GetValueOrDefault()),
                    cancellationToken);
            
            return new FormModel
            {
                Id = form.Id,
                Token = form.Token,
                SubmissionTimestamp = submission?.Timestamp ?? DateTimeOffset.UtcNow,
            };
        }

        private PageModel buildPage(IFormsPage page)
        {
            return new PageModel
            {
                Id = page.Id,
                Name = page.Name,
            };
        }

        private async Task<SessionModel> buildSession(Form form, IFormsPage page, CancellationToken cancellationToken)
        {
            // Every Handle call creates a new session from the form and then reads it back, so its
            // metadata and attachments are available to the field mapping.
            var sessionId = await _sessionService.CreateFromForm(form.Id, cancellationToken);
            var session = await _sessionService.GetSession(sessionId, cancellationToken);
            // Materialized once so the same mapped objects back both Fields and VueFields.
            var fields = itemMetadataFields(session, page, page.Fields).ToArray();

            return new SessionModel
            {
                Id = page.Id,
                Name = page.Name,
                Fields = fields,
                SubmitUrl = _urlHelper.Action(nameof(DFAController.Approve), "DFA", new {id = form.Id}),
                Sections = getSections(page.Fields, session, page),
                Actions = getActions(page),
                SessionId = session.Id,
                OpenUrl = null,
                TemplateId = null,
                VueFields = fields
                    .Select(i => i.Vue)
                    .NonNull()
                    .ToArray(),
            };
        }

        private IEnumerable<SectionModel> getSections(IEnumerable<Field> pageFields, IFormSession session, IFormsPage page)
        {
            var fields = pageFields.ToArray();
            // Pages without any PageSeperator get null for Sections, not an empty sequence.
            if (!fields.OfType<PageSeperator>().Any()) return null;

            // The Select is deferred, so each section's fields are mapped again, with a new filter
            // context, every time Sections is enumerated.
            return fields.OfType<PageSeperator>().Select(f =>
            {
                var metadataFields = itemMetadataFields(session, page, f.Fields).ToArray();

                return new SectionModel
                {
                    Id = f.FieldName,
                    Name = f.DisplayName,
                    Helptext = f.HelpText,
                    Optional = f.Optional,
                    Fields = metadataFields.ToArray(),
                    VueFields = metadataFields
                        .Select(field => field.Vue)
                        .NonNull()
                        .ToArray()
                };
            });
        }

        /// <summary>
        /// Yields approve, reject, delete and cancel in that order; as an iterator it runs lazily,
        /// so the reject field is translated again on each enumeration of Actions.
        /// </summary>
        private IEnumerable<SubmitAction> getActions(IFormsPage page)
        {
            // Approve is the only action that needs a payload and validation.
            yield return new SubmitAction
            {
                Id = "approve",
                Name = "Approve",
                RequiresPayment = false,
                Icon = "check",
                RequiresPayload = true,
                RequiresValidation = true,
                Style = "success",
            };
            
            // Reject opens its own interface with one mandatory text area, reject.comments,
            // translated with no filter context or metadata and exposed only as Vue models.
            yield return new SubmitAction
            {
                Id = "reject",
                Name = "Reject",
                RequiresPayment = false,
                Icon = "times",
                RequiresPayload = false,
                RequiresValidation = false,
                Style = "warning",
                Interface = new ActionInterface
                {
                    Fields = _imfMapper
                        .Translate(new CustomField[]
                                {
                                    new CustomField
                                    {
                                        FieldType = FieldTypes.TextArea,
                                        ValidationMandatory = true,
                                        FieldName = "reject.comments",
                                        DisplayName = "Comments"
                                    }
                                }, null, null)
                        .Select(field => field.Vue)
                }
            };
            
            yield return new SubmitAction
            {
                Id = "delete",
                Name = "Delete",
                RequiresPayment = false,
                Icon = "trash",
                RequiresPayload = false,
                RequiresValidation = false,
                Style = "danger",
            };

            yield return new SubmitAction
            {
                Id = "cancel",
                Name = "Cancel",
                RequiresPayment = false,
                Icon = null,
                RequiresPayload = false,
                RequiresValidation = false,
                Style = "default",
            };
        }

        private IEnumerable<ItemMetaDataField> itemMetadataFields(IFormSession session, IFormsPage page,
            IEnumerable<Field> fields)
        {
            var context = new FilterContextBuilderFactory().Default().Build();
            // ToList fixes the mapped objects so the upload and payment changes below modify the
            // same instances that are returned.
            var metadataFields = _imfMapper.Translate(fields, context, session.Metadata).ToList();
            // Lazy filter over the list; it is enumerated once by the loop below.
            var uploads = metadataFields.Where(i => i.FieldType == FieldTypes.Upload);
            foreach (var upload in uploads)
            {
                prepareUploadField(session, upload);
            }

            preparePaymentField(page, metadataFields);
            return metadataFields;
        }

        private void prepareUploadField(IFormSession session, ItemMetaDataField upload)
        {
            // All three file URLs carry the session id, tying uploads, downloads and deletes to
            // the session created for this review.
            upload.UploadFileUrl = _urlHelper.Action(nameof(DFAController.UploadFile), "DFA",
                new {sessionId = session.Id});
            upload.DownloadUrl = _urlHelper.Action(nameof(DFAController.DownloadFile),
                "DFA", new {sessionId = session.Id});
            upload.DeleteUrl = _urlHelper.Action(nameof(DFAController.DeleteFile), "DFA",
                new {sessionId = session.Id});

            // An upload field with no files gets only its URLs.
            if (upload.Files == null) return;
            foreach (var file in upload.Files)
            {
                // Each file id must be a GUID string, since new Guid throws FormatException
                // otherwise; a matching session attachment supplies the name and length.
                var dbFile = session.Attachments.FirstOrDefault(a => a.Id == new Guid(file.Id));
                if (dbFile != null)
                {
                    file.Name = dbFile.Name;
                    file.Length = dbFile.Length;
                    continue;
                }

                // A file with no matching attachment keeps its name, or shows its id when it has
                // none.
                file.Name = file.Name ?? file.Id;
            }
        }

        private void preparePaymentField(IFormsPage page, IEnumerable<ItemMetaDataField> itemMetaDataFields)
        {
            // SingleOrDefault throws if more than one payment field is mapped; with none, the
            // fields are left as they are.
            var paymentField = itemMetaDataFields.SingleOrDefault(i => i.FieldType == FieldTypes.Payment);
            if (paymentField != null)
            {
                _logger.Debug("Getting payment field settings");
                var vuePaymentField = paymentField.Vue as VuePaymentFieldModel;
                // A payment field whose Vue model is not a VuePaymentFieldModel is logged and
                // fails the whole request.
                if (vuePaymentField == null)
                {
                    _logger.Error("Vue field is not a valid payment type");
                    throw new InvalidOperationException("Vue field is not a valid type");
                }

                // The provider comes from the page's payment settings through the factory.
                vuePaymentField.Provider = _vuePaymentProviderFactory.For(page.Payments);
            }
        }

        private void guard(ReviewFormRequest request, Form form)
        {
            // Access requires the forms "create" operation on the form's page; failure surfaces as
            // an HTTP 404 "Form not found".
            if(!_authz.Authorize(_user, FormsResource.ForPage(form.PageId), "http://webapps.prirator.com/authorization/operations/forms/page#create"))
                throw new HttpException(404, "Form not found");
        }
    }
}
