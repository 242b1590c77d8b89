/*
 * Handles a FormRejected message by polling the read model through a FormQuery until the form
 * shows a rejection at least as recent as the event, for at most 30 seconds. If the rejection
 * shows up, the notifier sends the rejection. If not, a warning is logged and the method returns
 * normally, so no notification is sent.
 */
using System;
using System.Threading.Tasks;
using MassTransit;
using MediatR;
using Polly;
using PriraTor.WebApps.Forms.Domain.Events.Form;
using PriraTor.WebApps.Forms.Queries;
using Serilog;

namespace PriraTor.WebApps.Forms.Notifier
{
    /// <summary>
    /// Sends the rejection notification of a rejected form once the read model shows the rejection,
    /// since the notification reads the form from there.
    /// </summary>
    public class FormNotificationListener : IConsumer<FormRejected>
    {
        private static readonly TimeSpan ProjectionWait = TimeSpan.FromSeconds(30);

        private readonly IFormsNotifier _notifier;
        private readonly IMediator _mediator;
        private readonly ILogger _logger = Log.ForContext<FormNotificationListener>();

        public FormNotificationListener(IFormsNotifier notifier, IMediator mediator)
        {
            _notifier = notifier;
            _mediator = mediator;
        }

        public async Task Consume(ConsumeContext<FormRejected> context)
        {
            var rejected = context.Message;
            // The retry delays are 100 ms times the attempt number, capped at 1 s (100, 200, …
            // 1000, 1000 …), and the 30-second outer timeout bounds the endless retry.
            // ExecuteAndCapture returns query exceptions, timeouts and cancellation as the outcome
            // instead of throwing them.
            var projected = await Policy
                .TimeoutAsync(ProjectionWait)
                .WrapAsync(Policy.HandleResult<bool>(done => !done).WaitAndRetryForeverAsync(i => TimeSpan.FromMilliseconds(Math.Min(100 * i, 1000))))
                .ExecuteAndCaptureAsync(async ct =>
                {
                    var form = (await _mediator.Send(new FormQuery(rejected.AggregateId), ct)).Form;
                    // Comparing timestamps means a rejection older than this event does not count
                    // as projected.
                    return form?.Rejection != null && form.Rejection.Timestamp >= rejected.Timestamp;
                }, context.CancellationToken);

            if (projected.Outcome != OutcomeType.Successful)
            {
                _logger.Warning("Rejection of form {formId} did not reach the read model; no notification sent", rejected.AggregateId);
                return;
            }

            await _notifier.Rejected(rejected.AggregateId, context.CancellationToken);
        }
    }
}
