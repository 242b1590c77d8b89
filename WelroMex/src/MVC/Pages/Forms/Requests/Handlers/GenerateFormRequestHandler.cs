/*
 * Builds the view model for opening a forms page, choosing between a template-editing session, a
 * saved form reopened by id or by saved token, and a new session. Handle first resolves and
 * authorizes the page, then may return early with a token-required response for linked pages,
 * before any session is opened or created. Every path that yields a session ends in buildModel.
 * buildModel loads the session and maps the page's field definitions through the metadata mapper,
 * filtered by the current user and the session metadata. It also fills upload and payment field
 * details and adds the rejection and payment state of any form behind the session.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Web.Mvc;
using System.Web.Mvc.Routing;
using PriraTor.WebApps.Administration.Pages;
using PriraTor.WebApps.Administration.Pages.Forms;
using PriraTor.WebApps.Authorization;
using PriraTor.WebApps.Authorization.Contracts.Pages.Forms;
using PriraTor.WebApps.Forms.Queries;
using PriraTor.WebApps.Forms.Sessions;
using PriraTor.WebApps.Forms.Sessions.Commands;
using PriraTor.WebApps.Forms.Sessions.Queries;
using PriraTor.WebApps.Util.Enumerable;
using PriraTor.WebApps.Util.Filter;
using WelroMex.MVC.Forms.Fields.Vue;
using WelroMex.MVC.Models.Shared.Page;
using WelroMex.MVC.Pages.Forms.Models;
using WelroMex.MVC.Shared.Fields;
using MediatR;
using Serilog;
using ItemMetaDataField = WelroMex.Models.Shared.ItemMetaDataField;
using SectionModel = WelroMex.MVC.Pages.Forms.Models.SectionModel;
using SubmitAction = WelroMex.MVC.Pages.Forms.Models.SubmitAction;

namespace WelroMex.MVC.Pages.Forms.Requests.Handlers
{
    public class GenerateFormRequestHandler : IRequestHandler<GenerateFormRequest, GenerateModel>
    {
        private readonly IPageLocator<IFormsPage> _pageLocator;
        private readonly UrlHelper _urlHelper;
        private readonly IMediator _mediator;
        /// <summary>
        /// Turns administration field definitions into display fields; used once for the flat field
        /// list and again for each section's fields.
        /// </summary>
        private readonly IMetadataToFieldMapper _imfMapper;
        private readonly IPermissionsService _authz;
        private readonly VuePaymentProviderFactory _vuePaymentProviderFactory;
        private readonly ISessionService _sessionStorage;
        private readonly ILogger _logger = Log.ForContext<GenerateFormRequestHandler>();

        public GenerateFormRequestHandler(
            IPageLocator<IFormsPage> pageLocator,
            UrlHelper urlHelper,
            IMediator mediator,
            IMetadataToFieldMapper imfMapper,
            IPermissionsService authz,
            VuePaymentProviderFactory vuePaymentProviderFactory,
            ISessionService sessionStorage)
        {
            _pageLocator = pageLocator;
            _urlHelper = urlHelper;
            _mediator = mediator;
            _imfMapper = imfMapper;
            _authz = authz;
            _vuePaymentProviderFactory = vuePaymentProviderFactory;
            _sessionStorage = sessionStorage;
        }

        /// <summary>
        /// Order matters: the page and token checks run before any session is opened or created.
        /// Editing wins over Id, Id wins over SavedToken, and with none of them a new session is
        /// created for the page.
        /// </summary>
        public async Task<GenerateModel> Handle(GenerateFormRequest request, CancellationToken cancellationToken)
        {
            // guardPage throws for unauthorized users and returns null only for a disabled page,
            // so this exception covers the disabled case.
            var page = guardPage(request, request.User);
            if (page == null)
                throw new InvalidOperationException();

            // response is filled for every linked page but returned only when the link demands a
            // token and none was sent.
            if (requiresToken(request, page, out var response))
                return response;

            if (request.Editing != null)
            {
                // A template cannot be edited through a public link; such a request is answered as
                // not found.
                if (isPublicLinked(page, out _))
                    throw new HttpException(404, $"Could not find form {request.Id}");

                return await editTemplate(page, request.Editing, cancellationToken);
            }

            Guid sessionId;
            if (request.Id.HasValue)
            {
                sessionId = await openForm(request.Id.Value, cancellationToken);
            }
            else if (request.SavedToken != null)
            {
                // An unknown token does not throw: the model comes back with TokenValid false and
                // only the page filled in.
                var nullableId = await openForm(request.SavedToken, cancellationToken);
                if (nullableId.HasValue == false)
                    return new GenerateModel {TokenValid = false, Page = buildPageModel(page)};

                sessionId = nullableId.Value;
            }
            else
            {
                sessionId = await createNew(page, cancellationToken);
            }

            return await buildModel(page, sessionId, cancellationToken);
        }

        /// <summary>
        /// templateId must parse as a Guid. The session is created from that template, built like
        /// any other session, and then its actions are replaced.
        /// </summary>
        private async Task<GenerateModel> editTemplate(IFormsPage page, string templateId, CancellationToken cancellationToken)
        {
            if (Guid.TryParse(templateId, out var template) == false)
                throw new InvalidOperationException();

            // Create template session
            var sessionId = await _mediator.Send(new CreateSessionCommand(page.Id, template), cancellationToken);
            var model = await buildModel(page, sessionId, cancellationToken);
            // These two actions replace the ones from getActions, and neither requires validation.
            // The save action sends the template id in its AdditionalData under ewa.templateId.
            model.Session.Actions = new[]
            {
                new SubmitAction
                {
                    Id = "save",
                    Icon = "save",
                    Name = "Save template",
                    AdditionalData =
                    {
                        {"ewa.templateId", templateId}
                    },
                    Style = "success",
                    RequiresValidation = false,
                    RequiresPayload = true
                },
                new SubmitAction
                {
                    Id = "cancel",
                    Icon = null,
                    Name = "Cancel",
                    Style = "default",
                    RequiresValidation = false,
                    RequiresPayload = false
                }
            };
            return model;
        }

        /// <summary>
        /// Returns null for a disabled page. A public link returns the page without a permission
        /// check. Otherwise the page is returned when the user may view the forms resource, and
        /// UnauthorizedAccessException is thrown when not.
        /// </summary>
        private IFormsPage guardPage(GenerateFormRequest request, IPrincipal user)
        {
            var page = _pageLocator.GetPage(request.PageId);
            if (page.Enabled == false)
                return null;

            if (isPublicLinked(page, out _))
                return page;

            // Permission is checked against the base page's id, not the linked page's own id.
            if (_authz.Authorize(user, FormsResource.ForPage(page.GetBasePage().Id), "http://webapps.prirator.com/authorization/operations/forms/page#view"))
                return page;

            throw new UnauthorizedAccessException();
        }

        /// <summary>
        /// linked is set only when the result is true; otherwise it stays null.
        /// </summary>
        private static bool isPublicLinked(IFormsPage page, out ILinkedFormsPage linked)
        {
            linked = null;
            if (page is ILinkedFormsPage l && l.Link.IsPublic)
            {
                linked = l;
                return true;
            }

            return false;
        }

        /// <summary>
        /// For a page that is not linked, this returns false and leaves response null.
        /// </summary>
        private bool requiresToken(GenerateFormRequest request, IFormsPage page, out GenerateModel response)
        {
            response = null;

            if (page is ILinkedFormsPage l)
            {
                response = new GenerateModel
                {
                    Page = buildPageModel(page),
                    Session = null,
                    RequireToken = true,
                    IsEmbedded = true,
                    RefererUrl = l.Link.Referrer,
                    CssUrl = _urlHelper.Action("GenerateCss", "DFA", new {page.Id})
                };
                // Example: a link with RequireToken true and SavedToken set returns false, so
                // Handle goes on to open the form by token; with SavedToken null it returns true
                // and the prepared response is sent.
                return l.Link.RequireToken && request.SavedToken == null;
            }

            return false;
        }

        /// <summary>
        /// Returns null when no form matches the token; a matching form goes through the same
        /// status and campaign checks as an open by id.
        /// </summary>
        private async Task<Guid?> openForm(string savedToken, CancellationToken cancellationToken)
        {
            var form = await _mediator.Send(new FindFormForTokenQuery(savedToken), cancellationToken);

            if(form == null)
                return null;

            return await openForm(form.Id, cancellationToken);
        }

        /// <summary>
        /// Only forms in the IncompleteForm state can be reopened; any other state is logged and
        /// answered with 404. The campaign is checked before a session is created from the form.
        /// </summary>
        private async Task<Guid> openForm(Guid formId, CancellationToken cancellationToken)
        {
            var result = await _mediator.Send(new FormQuery(formId), cancellationToken);

            if (result.Form.Status != FormStatus.IncompleteForm)
            {
                _logger.Debug("Form is not in an openable state by end users. Current state: {state}", result.Form.Status);
                throw new HttpException(404, "Could not find the requested form");
            }

            await guardCampaign(result.Form);

            return await _sessionStorage.CreateFromForm(formId, cancellationToken);
        }

        /// <summary>
        /// A form without a campaign always passes; an expired or closed campaign makes the form
        /// look not found.
        /// </summary>
        private async Task guardCampaign(Form form)
        {
            if(form.CampaignId.HasValue == false)
                return;

            var campaign = await _mediator.Send(new CampaignSummaryQuery(form.CampaignId.Value));

            if (campaign.Expired || campaign.Status == CampaignStatus.Closed)
                throw new HttpException(404, "Could not find the requested form");
        }

        private async Task<Guid> createNew(IFormsPage page, CancellationToken cancellationToken = default, Guid? templateId = default)
        {
            return await _sessionStorage.CreateNew(page.Id, cancellationToken, templateId);
        }

        private async Task<GenerateModel> buildModel(IFormsPage page, Guid sessionId, CancellationToken cancellationToken)
        {
            // Get the session
            var session = await _sessionStorage.GetSession(sessionId, cancellationToken);

            // Get the resolved metadata fields
            var fields = getFields(page.Fields, session, page);

            // Is this page linked
            var linkedPage = page as ILinkedFormsPage;

            // Only sessions tied to a form load it, so a new or template session leaves Rejection
            // and Payment null.
            Form form = null;
            if (session.FormId != null)
            {
                var result = await _mediator.Send(new FormQuery(session.FormId.Value), cancellationToken);
                form = result?.Form;
            }

            return new GenerateModel
            {
                Session = buildFormModel(page, sessionId, fields, session),
                Rejection = buildRejectionModel(form?.Rejection),
                Payment = buildPaymentModel(form?.Payment),
                IsEmbedded = linkedPage != null,
                RefererUrl = linkedPage?.Link.Referrer,
                Page = buildPageModel(page),
                CssUrl = _urlHelper.Action("GenerateCss", "DFA", new {page.Id})
            };
        }

        private PaymentModel buildPaymentModel(Payment payment)
        {
            if (payment == null)
                return null;


            return new PaymentModel
            {
                Status = payment.Status,
                TransactionId = payment.TransactionId
            };
        }

        private RejectionModel buildRejectionModel(Rejection rejection)
        {
            if (rejection == null)
                return null;

            return new RejectionModel
            {
                Comments = rejection.Comments,
                Timestamp = rejection.Timestamp
            };
        }

        private PageModel buildPageModel(IFormsPage page)
        {
            return new PageModel
            {
                Id = page.Id,
                Name = page.Name
            };
        }

        /// <summary>
        /// Fields are materialised once so that both Fields and VueFields read the same instances.
        /// VueFields keeps only the non-null Vue models. OpenUrl is set only when saving is
        /// enabled.
        /// </summary>
        private SessionModel buildFormModel(IFormsPage page, Guid sessionId, IEnumerable<ItemMetaDataField> fields, IFormSession formSession)
        {
            var array = fields as ItemMetaDataField[] ?? fields.ToArray();

            return new SessionModel
            {
                Id = page.Id,
                Fields = array.ToArray(),
                SubmitUrl = _urlHelper.Action("Submit", "DFA", new{page.Id}),
                Sections = getSections(page.Fields, formSession, page),
                Actions = getActions(page),
                SessionId = sessionId,
                Name = page.Name,
                VueFields = array.Select(f=>f.Vue).NonNull().ToArray(),
                OpenUrl = page.Sessions.EnableSaving ? _urlHelper.Action("Generate", "DFA", new {page.Id}) : null
            };
        }

        private bool isPublic(IFormsPage page) => page is ILinkedFormsPage l && l.Link.IsPublic;

        /// <summary>
        /// Returns null, not an empty sequence, when the page has no PageSeperator. Select is
        /// deferred, so each section's fields are mapped through getFields only when the sequence
        /// is enumerated.
        /// </summary>
        private IEnumerable<SectionModel> getSections(IEnumerable<PriraTor.WebApps.Administration.Fields.Field> pageFields, IFormSession formSession,
            IFormsPage page)
        {
            var enumerable = pageFields.ToArray();

            if (enumerable.OfType<PriraTor.WebApps.Administration.Fields.PageSeperator>().Any() == false)
                return null;

            return enumerable.OfType<PriraTor.WebApps.Administration.Fields.PageSeperator>().Select(f =>
            {
                var array = getFields(f.Fields, formSession, page).ToArray();

                return new SectionModel
                {
                    Id = f.FieldName,
                    Name = f.DisplayName,
                    Helptext = f.HelpText,
                    Optional = f.Optional,
                    Fields = array.ToArray(),
                    VueFields = array.Select(field => field.Vue).NonNull().ToArray()
                };
            });
        }
        /// <summary>
        /// The mapper output is materialised so that the upload and payment changes below land on
        /// the same instances that are returned.
        /// </summary>
        private IEnumerable<ItemMetaDataField> getFields(IEnumerable<PriraTor.WebApps.Administration.Fields.Field> fields, IFormSession formSession,
            IFormsPage page)
        {
            var enumerable = _imfMapper.Translate(fields, buildFilter(formSession.Metadata), formSession.Metadata)
                .ToList();

            foreach (var upload in enumerable.Where(i => i.FieldType == PriraTor.WebApps.Administration.Fields.FieldTypes.Upload))
            {
                prepareUploadField(formSession, page, upload);
            }

            preparePaymentField(page, enumerable);

            return enumerable;
        }

        private void preparePaymentField(IFormsPage page, IEnumerable<ItemMetaDataField> itemMetaDataFields)
        {
            // Disabled payment fields are ignored; SingleOrDefault throws if more than one enabled
            // payment field is present.
            var paymentField = itemMetaDataFields.SingleOrDefault(i => i.FieldType == PriraTor.WebApps.Administration.Fields.FieldTypes.Payment && i.Disabled == false);
            if (paymentField != null)
            {
                _logger.Debug("Getting payment field settings");
                // An enabled payment field must carry a VuePaymentFieldModel; otherwise an error
                // is logged and the build stops with an exception.
                if (!(paymentField.Vue is VuePaymentFieldModel paymentFieldModel))
                {
                    _logger.Error("Vue field is not a valid payment type");
                    throw new InvalidOperationException("Vue field is not a valid type");
                }

                paymentFieldModel.Provider = _vuePaymentProviderFactory.For(page.Payments);
            }
        }

        /// <summary>
        /// Points the upload, download and delete URLs at the session's id. Each listed file takes
        /// its name and length from the session attachment with the same id. Each file id must be a
        /// Guid string, because Guid.Parse throws otherwise.
        /// </summary>
        private void prepareUploadField(IFormSession formSession, IFormsPage page, ItemMetaDataField upload)
        {
            upload.UploadFileUrl = _urlHelper.Action("UploadFile", "DFA", new
            {
                sessionId = formSession.Id
            });

            upload.DownloadUrl = _urlHelper.Action("DownloadFile", "DFA", new{ sessionId = formSession.Id});
            upload.DeleteUrl = _urlHelper.Action("DeleteFile", "DFA", new {sessionId = formSession.Id});

            if (upload.Files == null)
                return;

            foreach (var file in upload.Files)
            {
                var attachment = formSession.Attachments.FirstOrDefault(a => a.Id == Guid.Parse(file.Id));
                if (attachment != null)
                {
                    file.Name = attachment.Name;
                    file.Length = attachment.Length;
                }
                else
                {
                    // A file with no matching attachment keeps any name it has, or shows its id as
                    // its name.
                    file.Name ??= file.Id;
                }
            }
        }

        /// <summary>
        /// The filter context holds the current user and the session metadata; the mapper receives
        /// the metadata a second time alongside it.
        /// </summary>
        private PriraTor.WebApps.Util.Filter.IFilterContext buildFilter(PriraTor.WebApps.Metadata.IReadOnlyMetadataCollection metadata)
        {
            var builder = new PriraTor.WebApps.Util.Filter.FilterContextBuilderFactory().Default();
            builder.AddCurrentUser();
            builder.AddMetadata(metadata);
            return builder.Build();
        }

        /// <summary>
        /// Save comes first, and only when saving is enabled; Submit is always present and requires
        /// payment when page payments are enabled. Example: saving off and payments on yields only
        /// Submit, with RequiresPayment true.
        /// </summary>
        private IEnumerable<SubmitAction> getActions(IFormsPage page)
        {
            if(page.Sessions.EnableSaving)
                yield return new SubmitAction
                {
                    Id = "save",
                    Name = "Save",
                    Icon = "save",
                    Style = "primary",
                    RequiresValidation = false,
                    RequiresPayload = true,
                    RequiresPayment = false
                };

            yield return new SubmitAction
            {
                Id = "submit",
                Name = "Submit",
                Icon = "paper-plane",
                Style = "success",
                RequiresValidation = true,
                RequiresPayload = true,
                RequiresPayment = page.Payments.Enabled
            };
        }
    }
}
