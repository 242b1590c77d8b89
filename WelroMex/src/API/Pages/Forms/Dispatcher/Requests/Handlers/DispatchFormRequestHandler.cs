/*
 * Creates one form per requested address, attaches its campaign and metadata, commits the batch,
 * and then sends a notification for each created form in turn. Handle runs createForm first, so
 * every form is stored and committed before any notification starts. The returned ids stay in
 * address order, which lets Handle zip them back with the addresses. Before calling the notifier,
 * each notification polls the form query through the mediator until the form is visible with a
 * contact.
 */
using WelroMex.API.Pages.Forms.Dispatcher.Models;

using AutoMapper;
using PriraTor.WebApps.API.Contracts.Shared.Metadata;
using PriraTor.WebApps.Forms.Commands;
using PriraTor.WebApps.Forms.Forms;
using PriraTor.WebApps.Forms.Notifier;
using PriraTor.WebApps.Forms.Queries;
using PriraTor.WebApps.Metadata;
using PriraTor.WebApps.Metadata.Serialization.Mapping;
using WelroMex.Util.Polly;

using MediatR;

using Serilog;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace WelroMex.API.Pages.Forms.Dispatcher.Requests.Handlers
{
    public class DispatchFormRequestHandler : IRequestHandler<DispatchFormRequest, DispatchFormResponse>
    {
        private readonly IMediator _mediator;
        private readonly IFormStorageRepository _formStorage;
        private readonly IFormsNotifier _notifier;
        /// <summary>
        /// The logger comes from Serilog's static Log scoped to this class, so it is not injected.
        /// </summary>
        private readonly ILogger _logger = Log.ForContext<DispatchFormRequestHandler>();

        /// <summary>
        /// Built once for the type from MetadataProfile and shared by all instances; it turns the
        /// payload's metadata items into a metadata collection.
        /// </summary>
        private static readonly IMapper MetadataMapper = new MapperConfiguration(expression =>
            expression.AddProfile(new MetadataProfile())
        ).CreateMapper();

        public DispatchFormRequestHandler(IMediator mediator, IFormsNotifier notifier, IFormStorageRepository formStorage)
        {
            _mediator = mediator;
            _notifier = notifier;
            _formStorage = formStorage;
        }

        public async Task<DispatchFormResponse> Handle(DispatchFormRequest request, CancellationToken cancellationToken)
        {
            _logger.Debug("Creating forms requested for addresses");
            var formIds = await createForm(request.Payload.Addresses, request.FormId, request.Payload.Metadata, request.Payload.CampaignId, request.Payload.LinkId);
            _logger.Debug("Dispatching notifications for created forms");
            // Zip pairs ids with addresses by position and stops at the shorter sequence; because
            // createForm adds one id per address in order, each form is paired with the address it
            // was created for.
            foreach (var (formId, address) in formIds.Zip(request.Payload.Addresses, (formId, address) => (formId, address)))
            {
                await sendNotification(formId, address, cancellationToken);
            }
            return new DispatchFormResponse();
        }

        private async Task sendNotification(Guid formId, string address, CancellationToken cancellationToken)
        {
            try
            {
                // The predicate is true while the form is missing, or while it has no contact and
                // the address is not blank. The delay grows with the counter i, so i = 3 waits 300
                // ms, and the whole wait is limited to 30 seconds.
                _logger.Debug("Dispatching notification for form {formId}", formId);
                // The notifier reads the form and its contact from the read model, which the bus
                // fills after the commit.
                await PollyHelpers.PollWithTimeout(
                    async token => (await _mediator.Send(new FormQuery(formId), token)).Form,
                    form => form == null || form.Contact == null && !string.IsNullOrWhiteSpace(address),
                    TimeSpan.FromSeconds(30),
                    i => TimeSpan.FromMilliseconds(i * 100),
                    cancellationToken);
                // Reached only once the polling call has returned without throwing.
                await _notifier.Dispatch(formId, cancellationToken);
            }
            catch (Exception e)
            {
                _logger.Error(e, "Failed to dispatch notification for {formId}", formId);
                // The original exception is logged with the form id and kept as the inner
                // exception. The wrapper ends the loop in Handle, so later addresses get no
                // notification.
                throw new Exception("Failed to dispatch notification", e);
            }
        }

        /// <summary>
        /// Sends one create command per address, so duplicate addresses produce duplicate forms,
        /// and an empty array creates nothing but still commits.
        /// </summary>
        private async Task<IEnumerable<Guid>> createForm(string[] addressees, string pageId, MetadataItemModel[] metadata, Guid? campaignId = null, Guid? linkId = null)
        {
            var createdFormIds = new List<Guid>();
            foreach (var email in addressees)
            {
                var formId = await _mediator.Send(new CreateFormCommand(pageId, campaignId)
                {
                    Email = email
                });
                _logger.Debug("Created form {formId} for email {address}", formId, email);
                // Only forms dispatched under a campaign get the extra assignment command.
                if (campaignId.HasValue)
                {
                    await _mediator.Send(new AssignFormToCampaignCommand((Guid)formId, campaignId.Value));
                    _logger.Debug("Assigned form {formId} to campaign {campaginId}", formId, campaignId);
                }

                var form = await _formStorage.CreateForm((Guid)formId);
                _logger.Debug("Applied metadata to form {formId}", formId);
                // If mapping yields null, as it can when the payload has no metadata, a collection
                // built from null is stored instead, so Metadata is not left null.
                form.Metadata = MetadataMapper.Map<IMetadataCollection>(metadata) ?? new PriraTor.WebApps.Metadata.Values.MetadataCollection(null);
                await _formStorage.UpdateForm(form);

                createdFormIds.Add((Guid)formId);
                _logger.Debug("Finished initiating form {formId}", formId);
            }

            // One commit covers the whole batch, after every form has been updated; Handle starts
            // notifications only after this returns.
            await _formStorage.Commit();

            return createdFormIds;
        }
    }
}
