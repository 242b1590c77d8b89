/*
 * Quartz job that asks the notification issuer to dispatch pending indexing notifications. Whether
 * that succeeds or fails, it then replaces its own trigger with a one-shot trigger a configured
 * number of seconds ahead. DisallowConcurrentExecution keeps two runs from overlapping.
 */
using System.Threading.Tasks;
using PriraTor.WebApps.Administration.Infrastructure.Models;
using PriraTor.WebApps.Indexing.Notifications;
using Quartz;
using Serilog;

namespace WelroMex.Infrastructure.Scheduler
{
    [DisallowConcurrentExecution]
    public class IndexingNotificationDispatcher : IJob
    {
        readonly INotificationIssuer _issuer;
        readonly SettingsModel _settings;
        readonly ILogger _logger = Log.ForContext<IndexingNotificationDispatcher>();

        public IndexingNotificationDispatcher(INotificationIssuer issuer, SettingsModel settings)
        {
            _issuer = issuer;
            _settings = settings;
        }

        public async Task Execute(IJobExecutionContext context)
        {
            try
            {
                _logger.Information("Invoking indexing notifications");

                await _issuer.Dispatch();
            }
            catch (System.Exception ex)
            {
                _logger.Error(ex, "Failure in sending messages");
                // The exception is rethrown after logging so Quartz records the run as failed, but
                // the finally block reschedules before it propagates.
                throw;
            }
            finally
            {
                // CheckPendingInterval is parsed as seconds. A value of "10" schedules the next
                // run ten seconds from now, and an unparsable value falls back to five seconds.
                var nextRun = await context.Scheduler.RescheduleJob(context.Trigger.Key,
                    TriggerBuilder.Create().StartAt(System.DateTimeOffset.UtcNow.AddSeconds(double.TryParse(_settings.NotificationSettings.CheckPendingInterval, out var interval)
                        ? interval
                        : 5)).Build(), context.CancellationToken);
                _logger.Debug("Scheduling to run at {nextRun}", nextRun);
            }

        }
    }
}
