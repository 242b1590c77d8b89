using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MimeKit;
using PriraTor.WebApps.SMTP.Rules;
using PriraTor.WebApps.SMTP.Storage;
using Serilog;

namespace PriraTor.WebApps.SMTP
{
    /// <summary>
    /// Loads received messages and runs the rules on them; the rule outcome becomes the new status,
    /// and a failure marks the message faulted. One run at a time, so a retry and the scheduled job
    /// never take up the same message together.
    /// </summary>
    public class MailService : IMailService
    {
        /// <summary>
        /// Used when the caller passes no inclusion, so only pending messages are picked up by
        /// default.
        /// </summary>
        private static readonly ProcessInclusion PendingOnly = new ProcessInclusion { Pending = true };

        private readonly ILogger _logger = Log.ForContext<MailService>();
        private readonly IMessageRepository _repository;
        private readonly IMessageStore _store;
        private readonly IRuleExecutor _executor;
        /// <summary>
        /// One slot, held by both entry points for their whole run, so a single message is never
        /// processed by two callers at the same time.
        /// </summary>
        private readonly SemaphoreSlim _lock = new SemaphoreSlim(1, 1);

        public MailService(IMessageRepository repository, IMessageStore store, IRuleExecutor executor)
        {
            _repository = repository;
            _store = store;
            _executor = executor;
        }

        public async Task ProcessAllPending(CancellationToken cancellationToken, ProcessInclusion inclusion)
        {
            var statuses = included(inclusion ?? PendingOnly);

            // WaitAsync sits outside the try: if it is cancelled the slot was never taken and the
            // finally must not release it.
            await _lock.WaitAsync(cancellationToken);
            try
            {
                var messages = await _repository.GetByStatus(statuses, cancellationToken);
                foreach (var message in messages)
                {
                    // Cancellation is checked between messages; a message already started runs to
                    // the end of process.
                    cancellationToken.ThrowIfCancellationRequested();
                    await process(message, cancellationToken);
                }
            }
            finally
            {
                _lock.Release();
            }
        }

        public async Task ProcessPending(Guid messageId, CancellationToken cancellationToken, ProcessInclusion inclusion)
        {
            var statuses = included(inclusion ?? PendingOnly);

            await _lock.WaitAsync(cancellationToken);
            try
            {
                var message = await _repository.Get(messageId, cancellationToken);
                if (message == null)
                {
                    _logger.Warning("Message {messageId} does not exist", messageId);
                    return;
                }

                // A message whose status is not in the included set is left alone, e.g. a held
                // message when only Pending is included.
                if (!statuses.Contains(message.Status))
                {
                    _logger.Debug("Message {messageId} is {status}, not processed", messageId, message.Status);
                    return;
                }

                await process(message, cancellationToken);
            }
            finally
            {
                _lock.Release();
            }
        }

        private async Task process(ReceivedMessage message, CancellationToken cancellationToken)
        {
            MailItemStatus status;
            try
            {
                MimeMessage content;
                using (var stream = await _store.Open(message.Id, cancellationToken))
                {
                    content = await MimeMessage.LoadAsync(stream, cancellationToken);
                }

                status = await _executor.Execute(message, content, cancellationToken);
                _logger.Information("Message {messageId} processed: {status}", message.Id, status);
            }
            catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
            {
                // Cancellation by the caller's token propagates and leaves the stored status
                // unchanged; any other failure is recorded as Faulted.
                throw;
            }
            catch (Exception e)
            {
                _logger.Error(e, "Processing message {messageId} failed", message.Id);
                status = MailItemStatus.Faulted;
            }

            // The in-memory status is set only after the repository write succeeds, so both agree.
            await _repository.UpdateStatus(message.Id, status, cancellationToken);
            message.Status = status;
        }

        /// <summary>
        /// Maps inclusion flags to statuses. With every flag false the array is empty, so nothing
        /// is processed.
        /// </summary>
        private static MailItemStatus[] included(ProcessInclusion inclusion)
        {
            var statuses = new List<MailItemStatus>();
            if (inclusion.Pending)
            {
                statuses.Add(MailItemStatus.Pending);
            }
            if (inclusion.Held)
            {
                statuses.Add(MailItemStatus.Hold);
            }
            if (inclusion.Failed)
            {
                statuses.Add(MailItemStatus.Faulted);
            }
            return statuses.ToArray();
        }
    }
}
