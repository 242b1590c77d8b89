/*
 * Creates a form on a page and returns its id and access token. Handle runs in a fixed order. It
 * authorizes the caller and confirms that the optional campaign exists and belongs to the page. It
 * then sends the create command to get the form id, maps and stores the posted metadata on a new
 * storage entity and commits. Next it polls until a token for the form is available, and last it
 * sends a notification when an address was given. A notification failure is only logged, so it
 * cannot fail a form that was already created.
 */
using System;
using System.Collections.Immutable;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using AutoMapper;
using Castle.Core.Internal;
using PriraTor.WebApps.Authorization;
using PriraTor.WebApps.Authorization.Contracts.Pages.Forms;
using PriraTor.WebApps.Common.Domain;
using PriraTor.WebApps.Forms.Commands;
using PriraTor.WebApps.Forms.Domain.Entities;
using PriraTor.WebApps.Forms.Forms;
using PriraTor.WebApps.Forms.Notifier;
using PriraTor.WebApps.Forms.Queries;
using PriraTor.WebApps.Forms.Sessions.Queries;
using PriraTor.WebApps.Metadata;
using PriraTor.WebApps.Metadata.Serialization.Mapping;
using WelroMex.API.Pages.Forms.Management.Requests;
using WelroMex.Util.Polly;
using MediatR;
using Serilog;

namespace WelroMex.API.Pages.Forms.Management.Requests.Handlers
{
    public class CreateFormRequestHandler : IRequestHandler<CreateFormRequest, Models.CreateFormResponse>
    {
        private readonly IPermissionsService _authz;
        private readonly IMediator _mediator;
        private readonly IFormsNotifier _formNotifier;
        private readonly IFormStorageRepository _formStorage;
        private readonly ILogger _logger = Log.ForContext<CreateFormRequestHandler>();

        /// <summary>
        /// Built once per type from MetadataProfile and shared by every handler instance, so mapper
        /// setup is not repeated per request.
        /// </summary>
        private static readonly IMapper MetadataMapper = new MapperConfiguration(expression =>
            expression.AddProfile(new MetadataProfile())
        ).CreateMapper();

        public CreateFormRequestHandler(IPermissionsService authz, IMediator mediator, IFormsNotifier formNotifier, IFormStorageRepository formStorage)
        {
            _authz = authz;
            _mediator = mediator;
            _formNotifier = formNotifier;
            _formStorage = formStorage;
        }
        
        public async Task<Models.CreateFormResponse> Handle(CreateFormRequest request, CancellationToken cancellationToken)
        {
            await guard(request);

            // An unknown campaign and a campaign of another page both end here, with 400 and the
            // same reason phrase.
            if (!await checkCampaign(request.PageId, request.Payload.CampaignId))
            {
                throw new HttpResponseException(new HttpResponseMessage(HttpStatusCode.BadRequest)
                {
                    ReasonPhrase = "Campaign does not exist"   
                });
            }

            // The notification address goes to the command as Email; the result is the new form's
            // id, used afterwards for storage, the token and the notification.
            var form = await _mediator.Send(new CreateFormCommand(request.PageId, request.Payload.CampaignId)
            {
                Email = request.Payload.NotificationAddress
            }, cancellationToken);

            // Converts the payload metadata into the IMetadataCollection held by the storage
            // entity, using the static mapper.
            var metadata = MetadataMapper.Map<IMetadataCollection>(request.Payload.Metadata);

            // Awaited to completion, commit included, before the token lookup starts.
            await saveForm(cancellationToken, form, metadata);
            
            var token = await getToken(cancellationToken, form);

            // No address means no notification; a null or empty string skips dispatch entirely.
            if (!request.Payload.NotificationAddress.IsNullOrEmpty())
            {
                await dispatchNotification(form, cancellationToken);
            }
            
            return new Models.CreateFormResponse
            {
                PageId = request.PageId,
                CampaignId = request.Payload.CampaignId,
                SavedId = form,
                Token = token
            };
        }

        /// <summary>
        /// Returns true when no campaign id is given, false when the campaign is not found, and
        /// otherwise whether it belongs to the page; a campaign of page "p1" checked for "p2"
        /// returns false.
        /// </summary>
        private async Task<bool> checkCampaign(string pageId, Guid? campaignId = null)
        {
            if (!campaignId.HasValue) return true;

            var campaign = await _mediator.Send(new CampaignSummaryQuery(campaignId.Value));
            
            if (campaign is null) return false;

            return campaign.PageId == pageId;
        }

        /// <summary>
        /// Repeats TokenForFormQuery through PollyHelpers with a predicate that flags a null or
        /// empty token, a 30 second limit and a delay function of i times 100 ms, which gives 300
        /// ms for i = 3.
        /// </summary>
        private async Task<string> getToken(CancellationToken cancellationToken, Id<Form> form)
        {
            return await PollyHelpers.PollWithTimeout(
                async token => await _mediator.Send(new TokenForFormQuery(form), cancellationToken),
                b => b.IsNullOrEmpty(),
                TimeSpan.FromSeconds(30),
                i => TimeSpan.FromMilliseconds(i * 100), 
                cancellationToken
            );
        }

        /// <summary>
        /// Creates the storage entity for the form id, attaches the metadata and updates it, with
        /// the three steps ending in a single Commit.
        /// </summary>
        private async Task saveForm(CancellationToken cancellationToken, Id<Form> form, IMetadataCollection metadata)
        {
            var formEntity = await _formStorage.CreateForm(form, cancellationToken);

            formEntity.Metadata = metadata;
            await _formStorage.UpdateForm(formEntity, cancellationToken);
            
            await _formStorage.Commit();
        }

        /// <summary>
        /// Any exception from the notifier is caught and logged as a warning with the form id, so
        /// Handle still returns its response.
        /// </summary>
        private async Task dispatchNotification(Guid formId, CancellationToken cancellationToken)
        {
            try
            {
                await _formNotifier.Dispatch(formId, cancellationToken);
            }
            catch (Exception e)
            {
                _logger.Warning(e, "Failed to dispatch notification for {formId}", formId);
            }
        }

        /// <summary>
        /// A synchronous check that returns a completed task so Handle can await it; a principal
        /// lacking the create operation on the page's forms resource gets 401.
        /// </summary>
        private Task guard(CreateFormRequest request)
        {
            _logger.Debug("Checking if user has creation permission (manager)");
            
            if (!_authz.Authorize(request.User, FormsResource.ForPage(request.PageId), "http://webapps.prirator.com/authorization/operations/forms/page#create"))
            {
                throw new HttpResponseException(HttpStatusCode.Unauthorized);
            }

            return Task.CompletedTask;
        }
    }
}
