/*
 * Handles a posted form: it checks that the page is enabled and viewable, reads the action and
 * optional template id from the form values, and dispatches to save, submit, cancel or template
 * save. Every path but cancel first rebuilds the session metadata from the posted values, moving
 * signature image files into session attachments. Save and submit then link the session to a
 * stored form, creating one if needed, and assign a contact; submit also checks the quota, sends
 * the submit command and polls for up to thirty seconds for a settled status. The session is
 * deleted after cancel, after save, or after a submit with no error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using Autofac;
using PriraTor.WebApps.Administration.Payments;
using PriraTor.WebApps.Metadata.Values;
using PriraTor.WebApps.Authorization;
using PriraTor.WebApps.Administration.Pages;
using PriraTor.WebApps.Administration.Pages.Forms;
using PriraTor.WebApps.Metadata;
using PriraTor.WebApps.Forms.Commands;
using PriraTor.WebApps.Forms.Domain.Entities;
using PriraTor.WebApps.Forms.Forms;
using PriraTor.WebApps.Forms.Queries;
using PriraTor.WebApps.Forms.Sessions;
using PriraTor.WebApps.Forms.Submissions.Queries;
using PriraTor.WebApps.Forms.Templates.Commands;
using PriraTor.WebApps.Forms.Throughput;
using PriraTor.WebApps.Payments.Settings;
using PriraTor.WebApps.Payments.Transactions.Query;
using PriraTor.WebApps.Util.Filter.Runtime;
using WelroMex.MVC.Pages.Forms.Models;
using WelroMex.MVC.Shared.Fields;
using MediatR;
using PriraTor.WebApps.Authorization.Contracts.Pages.Forms;
using PriraTor.WebApps.Payments.Transactions;
using Microsoft.AspNet.Identity;
using Polly;
using Polly.Timeout;
using Serilog;
using FileMode = System.IO.FileMode;
using IFileSystem = System.IO.Abstractions.IFileSystem;
using PriraTor.WebApps.Administration.Fields;
using PriraTor.WebApps.Util;

namespace WelroMex.MVC.Pages.Forms.Requests.Handlers
{
	public class SubmitFormRequestHandler : IRequestHandler<SubmitFormRequest, SubmitResultModel>
    {
        private readonly IMediator _mediator;
	    private readonly IPageLocator<IFormsPage> _pageLocator;
	    private readonly IFormMetadataFactory _metadataFactory;
        private readonly IFileSystem _filesystem;
	    private readonly IPermissionsService _authz;
	    private readonly ISessionService _sessionService;
	    private readonly IQuotaFacade _quotaFacade;
	    private readonly IFormStorageRepository _formStorage;
	    /// <summary>
	    /// The injected principal is used only by updateContact; guardPage and submitForm use
	    /// message.User instead.
	    /// </summary>
	    private readonly IPrincipal _user;

	    private readonly ILogger _logger = Log.ForContext<SubmitFormRequestHandler>();

        public SubmitFormRequestHandler(IMediator mediator, IPageLocator<IFormsPage> pageLocator,
            IFormMetadataFactory metadataFactory, IFileSystem filesystem,
            IPermissionsService authz, ISessionService sessionService, IQuotaFacade quotaFacade, IFormStorageRepository formStorage,
            IPrincipal user)
        {
            _mediator = mediator;
            _pageLocator = pageLocator;
            _metadataFactory = metadataFactory;
            _filesystem = filesystem;
            _authz = authz;
            _sessionService = sessionService;
            _quotaFacade = quotaFacade;
            _formStorage = formStorage;
            _user = user;
        }

	    /// <summary>
	    /// The page is guarded before anything else is read, so a disabled or unauthorized page
	    /// throws before any session work starts.
	    /// </summary>
	    public async Task<SubmitResultModel> Handle(SubmitFormRequest message, CancellationToken ct)
	    {
		    var pageId = message.PageId;

		    var page = guardPage(pageId, message.User).GetBasePage();

		    // Both values come from the posted form; a template id that is present but not a Guid
		    // throws ArgumentException here, before dispatch.
		    var actionString = getFormAction(message);
		    var templateId = getTemplateId(message);

		    _logger.Verbose("Form Action: {actionString}", actionString ?? "none");

            // Cases are tried in order on the (action, templateId) pair: (Save, null) saves the
            // form, Submit and Cancel ignore the template id, and (Save, some Guid) reaches the
            // last case and saves the template.
            switch (actionString, templateId)
            {
                case (SubmitFormRequest.Actions.Save, null):
                    _logger.Debug("Save form requested for page {pageId} and session {sessionId}", page.Id, message.SessionId);
                    return await saveForm(message, ct, page);
                case (SubmitFormRequest.Actions.Submit, _):
                    _logger.Debug("Submit form requested for page {pageId} and session {sessionId}", page.Id, message.SessionId);
                    return await submitForm(message, ct, page);
                case (SubmitFormRequest.Actions.Cancel, _):
                    _logger.Debug("Cancel form requested for page {pageId} and session {sessionId}", page.Id, message.SessionId);
                    return await cancelForm(message, ct);
                case (SubmitFormRequest.Actions.Save, var template) when template != null:
                    _logger.Debug("Save template requested for template {templateId} and session {sessionId}", templateId, message.SessionId);
                    return await saveTemplate(message, ct, page, template!.Value);
            }

            // Any other action, including a missing one, ends here.
            throw new ArgumentOutOfRangeException();
        }

	    /// <summary>
	    /// Discards the session without touching the page or any stored form, and reports Deleted.
	    /// </summary>
	    private async Task<SubmitResultModel> cancelForm(SubmitFormRequest message, CancellationToken cancellationToken)
	    {
	        var sessionId = getSessionId(message);

	        _logger.Debug("Removing data, discarding session {sessionId}", sessionId);

	        // Discard session
	        await _sessionService.Delete(sessionId, cancellationToken);

	        return new SubmitResultModel {Deleted = true};
	    }

	    /// <summary>
	    /// Throws a 404 HttpException for a disabled page, lets a publicly linked page through
	    /// without authorization, and otherwise requires the view permission on the base page's id,
	    /// throwing UnauthorizedAccessException when it is refused.
	    /// </summary>
	    private IFormsPage? guardPage(string pageId, IPrincipal? user)
	    {
	        var page = _pageLocator.GetPage(pageId);

	        if (!page.Enabled)
		        throw new HttpException(404, "Page not found");

	        if (isPublicLinked(page, out var _))
		        return page;

	        if (!_authz.Authorize(user, FormsResource.ForPage(page.GetBasePage().Id), Operations.Forms.Page.View))
	        {
		        throw new UnauthorizedAccessException();
	        }

	        return page;
	    }

	    /// <summary>
	    /// True only for a linked page whose link is public; linked then holds that page, and null
	    /// otherwise.
	    /// </summary>
	    private static bool isPublicLinked(IFormsPage page, out ILinkedFormsPage? linked)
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
	    /// The session metadata is written before updateOrCreate links it to a form, and the quota
	    /// check comes after the form exists but before the submit command, so a 402 leaves a
	    /// created, unsubmitted form and the session in place.
	    /// </summary>
	    private async Task<SubmitResultModel> submitForm(SubmitFormRequest message,
		    CancellationToken cancellationToken, IFormsPage page)
	    {
		    var sessionId = getSessionId(message);

		    await updateSession(page, sessionId, message, cancellationToken);

		    var formId = await updateOrCreate(sessionId, page, cancellationToken);

		    await checkForThroughput(page);

		    // The command yields only a submission id; the real outcome is read by polling below.
		    var submissionId = await _mediator.Send(new SubmitFormCommand(formId, message.User.Identity.GetUserId()), cancellationToken);

		    _logger.Information("Form successfully submitted with submission {submissionId}", submissionId);

		    var result = await waitForSubmission(submissionId, cancellationToken);

		    // The session is removed only when no error text was set, so it survives a timeout, a
		    // failed payment or any other failure.
		    if (result.Error.IsNullOrWhitespace())
		    {
			    await removeSession(sessionId, cancellationToken);
		    }

		    return result;
	    }

	    /// <summary>
	    /// Polls SubmissionQuery until the submission exists and is neither Waiting nor Submitting,
	    /// sleeping 100 ms times the retry number between tries (100, 200, 300 ms ...), inside a 30
	    /// second optimistic timeout. The sleeps add up to 50·n·(n+1) ms, so about 24 retries fit
	    /// before the timeout. Optimistic timeout works through cancellation, so the timeout token
	    /// is handed to the retry loop and each query gets the retry token.
	    /// </summary>
	    private async Task<SubmitResultModel> waitForSubmission(Guid submissionId, CancellationToken cancellationToken)
	    {
		    ISubmission? submission = null;

		    try
		    {
			    submission = await Policy
				    .TimeoutAsync(30, TimeoutStrategy.Optimistic)
				    .ExecuteAsync(async timeoutCt =>
				    {

					    return await Policy
						    .HandleResult<ISubmission?>(s =>
							    s == null || s.Status == SubmissionStatus.Waiting ||
							    s.Status == SubmissionStatus.Submitting)
						    .WaitAndRetryForeverAsync(i => TimeSpan.FromMilliseconds(100 * i))
						    .ExecuteAsync(async retryCt => await _mediator.Send(new SubmissionQuery(submissionId), cancellationToken: retryCt), timeoutCt);
				    }, cancellationToken: cancellationToken);
		    }
		    catch (TimeoutRejectedException)
		    {
			    // A timeout becomes an error result carrying the submission id instead of
			    // propagating.
			    _logger.Error("Form submission request timed out waiting for submission status");

			    return new SubmitResultModel
			    {
				    SubmissionId = submissionId.ToString(), 
				    Error = "Submission timeout. Please try again"
			    };
		    }
		    catch (Exception e)
		    {
			    // Any other exception is logged with the submission id and reported as a generic
			    // internal error.
			    _logger.Error(e, "Form submission {submissionId} request failed", submissionId);

			    return new SubmitResultModel
			    {
				    SubmissionId = submissionId.ToString(),
				    Error = "Internal Error has occurred"
			    };
		    }
		    
		    // Reaching here means the retry condition was met, so the submission is non-null and
		    // neither Waiting nor Submitting.
		    return await getSubmissionModel(submission!);
	    }

	    /// <summary>
	    /// A Failed submission gives an error and any other status gives just the id. When the
	    /// failed submission has a payment whose status is Failed, the transaction's response is
	    /// shown, e.g. code 51 with no message gives "Payment Failed (51) - (No Provider Message)";
	    /// otherwise the text is "Submission failed".
	    /// </summary>
	    private async Task<SubmitResultModel> getSubmissionModel(ISubmission submission)
	    {
		    if (submission.Status == SubmissionStatus.Failed)
		    {
			    if (submission.PaymentId.HasValue)
			    {
				    var payment = await _mediator.Send(new PaymentQuery(submission.PaymentId.Value));

				    // A missing payment, or one not in Failed status, falls through to the generic
				    // failure.
				    if (payment?.Status == PaymentStatus.Failed)
				    {
					    var transaction = await _mediator.Send(new GetTransactionQuery(payment.TransactionId));

					    return new SubmitResultModel
					    {
						    Error = $"Payment Failed ({transaction.Response.ResponseCode}) - {transaction.Response.Message ?? "(No Provider Message)"}", 
						    SubmissionId = submission.Id.ToString()
					    };
				    }
			    }

			    return new SubmitResultModel
			    {
				    SubmissionId = submission.Id.ToString(),
				    Error = "Submission failed"
			    };
		    }

		    return new SubmitResultModel
		    {
			    SubmissionId = submission.Id.ToString(),
		    };
	    }

	    /// <summary>
	    /// Reuses the form already linked to the session, or creates one for this page with no
	    /// campaign, then records the link on the session and assigns the form's contact.
	    /// </summary>
	    private async Task<Guid> updateOrCreate(Guid sessionId, IFormsPage page, CancellationToken cancellationToken)
	    {
		    var session = await _sessionService.GetSession(sessionId, cancellationToken);

		    var formId = session.FormId ?? await createForm(page.Id, null, cancellationToken);

		    await _sessionService.Persist(session.Id, formId, cancellationToken);

		    await updateContact(page, formId, cancellationToken);

		    return formId;

	    }

	    /// <summary>
	    /// A signed-in user becomes the contact directly. For anonymous users, the page's contact
	    /// settings name a metadata field; only a single, non-blank value in the stored form's
	    /// metadata is assigned as an external contact, and any other case leaves the contact
	    /// unset.
	    /// </summary>
	    private async Task updateContact(IFormsPage page, Guid formId, CancellationToken cancellationToken)
	    {
		    if (_user.Identity.IsAuthenticated)
		    {
			    await _mediator.Send(AssignFormContactCommand.FromInternal(formId, _user.Identity.GetUserId()), cancellationToken);
			    return;
		    }

		    var sourceField = page.Sessions.Contact;

		    var metadata = (await _formStorage.GetForm(formId, cancellationToken)).Metadata;

		    if(sourceField.EmailSource.IsNullOrWhitespace())
			    return;

		    // The type pattern is false for null as well as for other item kinds, so both cases
		    // return here.
		    if(!(metadata[sourceField.EmailSource] is SingleMetadataItem item) || item.Value.IsNullOrWhitespace())
			    return;

		    await _mediator.Send(AssignFormContactCommand.FromExternal(formId, item.Value), cancellationToken);
	    }

	    private async Task removeSession(Guid sessionId, CancellationToken cancellationToken)
	    {
		    await _sessionService.Delete(sessionId, cancellationToken);
	    }


	    /// <summary>
	    /// Throws HttpException 402 when the quota facade reports that processing is not allowed.
	    /// </summary>
	    private async Task checkForThroughput(IFormsPage page)
	    {
		    var ok = await _quotaFacade.CanProcess();

		    if (!ok)
		    {
			    throw new HttpException(402, "Quota for form submission exceeded");
		    }
	    }

	    private IMetadataCollection toCollection(IMetaDataItem fieldData)
        {
	        var collection = new MetadataCollection();

            if (fieldData is ObjectMetadataItem items)
            {
                foreach (var item in items)
                {
                    collection.Add(item);
                }
                return collection;
            }

            collection.Add(fieldData);
            return collection;
        }

	    private IEnumerable<SettingValue> getCapabilitySettings(ProviderSetting[] paymentsSettings, FilterHelper filterHelper)
	    {
			foreach (var setting in paymentsSettings)
			{
				yield return new SettingValue
				{
					Id = setting.Id, Values = setting.Values.Select(v =>
					{
						if (!FilterHelper.ContainsFilters(v))
							return v;

						return filterHelper.Process(v).GetAwaiter().GetResult();
			        }).ToArray()
				};
			}
        }

	    /// <summary>
	    /// A missing ewa.templateId means no template; a value that does not parse as a Guid, such
	    /// as "abc", throws ArgumentException rather than being ignored.
	    /// </summary>
	    private Guid? getTemplateId(SubmitFormRequest message)
	    {
		    var templateString = message.Form["ewa.templateId"];

		    if (templateString == null)
			    return null;
		    if (!Guid.TryParse(templateString, out var templateId))
			    throw new ArgumentException();

		    return templateId;
	    }

	    /// <summary>
	    /// ewa.sessionId is required on every path that calls this; a missing or non-Guid value
	    /// throws ArgumentException.
	    /// </summary>
	    private Guid getSessionId(SubmitFormRequest message)
	    {
		    if (!Guid.TryParse(message.Form["ewa.sessionId"], out var sessionId))
			    throw new ArgumentException();

		    return sessionId;
	    }

        /// <summary>
        /// Allowed only when the page enables saving, else 400. After updating the session it reads
        /// it back and throws if it cannot be found, then links it to a form, deletes the session
        /// and returns the form id in "D" format as SavedId.
        /// </summary>
        private async Task<SubmitResultModel> saveForm(SubmitFormRequest message,
             CancellationToken cancellationToken, IFormsPage page)
        {
	        if (!page.Sessions.EnableSaving)
		        throw new HttpException(400, "Invalid form action");

	        var sessionId = getSessionId(message);

            await updateSession(page, sessionId, message, cancellationToken);

	        var session = await _sessionService.GetSession(sessionId, cancellationToken);

			if(session == null)
				throw new Exception("Failed to read session");

			var formId = await updateOrCreate(sessionId, page, cancellationToken);

			await _sessionService.Delete(sessionId, cancellationToken);

			return new SubmitResultModel
			{
				SavedId = formId.ToString("D"),
			};
		}

		/// <summary>
		/// Creates the form through the mediator, then a storage entry under the same id, which is
		/// the entry updateContact later reads with GetForm.
		/// </summary>
		private async Task<Guid> createForm(string pageId, Guid? campaignId, CancellationToken cancellationToken)
		{
			var formId = await _mediator.Send(new CreateFormCommand(pageId, campaignId), cancellationToken);

			await _formStorage.CreateForm((Guid)formId, cancellationToken);

			return formId;
		}

        /// <summary>
        /// Signature paths are swapped for attachment ids before the metadata is written, so the
        /// session stores attachment ids rather than temporary file paths for signatures.
        /// </summary>
        private async Task updateSession(IFormsPage page, Guid sessionId, SubmitFormRequest message,
            CancellationToken cancellationToken)
        {
            _logger.Debug("Updating form session metadata");

            var metadata = await getFormMetadata(message, page, cancellationToken);

            await processSignature(page.Fields, metadata, sessionId, cancellationToken);

            await _sessionService.UpdateMetadata(sessionId, metadata, cancellationToken);

            _logger.Debug("Session {sessionId} updated", sessionId);
        }

        /// <summary>
        /// For each signature field whose item has a non-blank path attribute, copies that file
        /// into the session as signature.png, deletes the file and replaces the path attribute with
        /// an attachmentId attribute. Page separators are walked recursively, so signatures inside
        /// sections are handled too.
        /// </summary>
        private async Task processSignature(IEnumerable<Field> fields, IMetadataCollection metadata, Guid sessionId, CancellationToken cancellationToken)
        {
            _logger.Debug("Processing signature fields");

            foreach (var field in fields.OfType<SignatureField>())
            {
                var signatureData = metadata[field.FieldName];
                
                if (signatureData is SingleMetadataItem item)
                {
                    var pathAttribute = item.Attributes.FirstOrDefault(a => a.Key == "path");

                    if (pathAttribute != null && !pathAttribute.Value.IsNullOrWhitespace())
                    {
                        Guid attachmentId;
                        // The using block closes the stream before the file is deleted below.
                        using (var ms = _filesystem.FileStream.Create(pathAttribute.Value, FileMode.Open))
                            attachmentId = await _sessionService.AddAttachment(sessionId, "signature.png", ms, cancellationToken);

                        _filesystem.File.Delete(pathAttribute.Value);

                        // With the path attribute gone, a later pass over the same metadata finds
                        // no path and leaves the item alone.
                        item.Attributes.Add(new MetaDataItemAttribute("attachmentId", attachmentId.ToString()));
                        item.Attributes.Remove(pathAttribute);
                    }
                }
            }

            foreach (var section in fields.OfType<PageSeperator>())
            {
                await processSignature(section.Fields, metadata, sessionId, cancellationToken);
            }
        }

        private Task<IMetadataCollection> getFormMetadata(SubmitFormRequest message, IFormsPage page, CancellationToken ct)
        {
            return _metadataFactory.From(message.Form, page.Fields, ct, false);
        }

        /// <summary>
        /// Updates the session from the posted values, then sends UpdateTemplate for this page,
        /// session and template; the session is kept and an empty result is returned.
        /// </summary>
        private async Task<SubmitResultModel> saveTemplate(SubmitFormRequest message, CancellationToken ct, IFormsPage page,
	        Guid templateId)
        {
	        var sessionId = getSessionId(message);
	        
	        await updateSession(page, sessionId, message, ct);

	        await _mediator.Send(new UpdateTemplate(page.Id, sessionId, templateId), ct);

	        return new SubmitResultModel();
        }

        /// <summary>
        /// Yields null when the action key is absent, which Handle logs as "none" and then rejects.
        /// </summary>
        private static string? getFormAction(SubmitFormRequest message)
	    {
		    return message.Form[SubmitFormRequest.ActionKey];
	    }
    }
}
