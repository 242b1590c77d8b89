/*
 * A Quartz job that scans the indexing queues once per run and then replaces its own trigger with
 * a one-shot trigger set QueueScannerInterval seconds ahead. It therefore repeats by rescheduling
 * itself rather than through a repeating schedule.
 */
namespace WelroMex.Infrastructure.Scheduler
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;
    using PriraTor.WebApps.Administration.Infrastructure.Models;
    using Quartz;
    using Serilog;
    using System.Web;
    using PriraTor.WebApps.Indexing;
    using PriraTor.WebApps.Indexing.Services;

    /// <summary>
    /// Quartz never runs two instances of this job's key at once, so a slow scan is not overlapped
    /// by the next run.
    /// </summary>
    [DisallowConcurrentExecution]
    internal class IndexingQueueWatcher : IJob
    {
        private readonly QueueScanner _service;
        private readonly SettingsModel _settings;
        private readonly ILogger _logger = Log.ForContext<IndexingQueueWatcher>();

        public IndexingQueueWatcher(QueueScanner service, SettingsModel settings)
        {
            _service = service;
            _settings = settings;
        }

        #region IJob

        public async Task Execute(IJobExecutionContext context)
        {
            _logger.Information("Scanning queues");
            // The scan runs under the background worker principal set on the current thread.
            Thread.CurrentPrincipal = BackgroundWorkerPrincipal.Instance;

            var ct = context.CancellationToken;

            try
            {
                await _service.ScanQueues(ct);
                _logger.Information("Queues scanned");
            }
            catch (OperationCanceledException)
            {
                // Cancellation, such as an interrupt from Scheduler.Stop, is logged as an ordinary
                // outcome. Any other error is logged and swallowed, so Quartz does not see the run
                // fail.
                _logger.Information("Directory scanning cancelled");
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Error occured during scanning");
            }
            finally
            {
                //Regardless of scanning we must ensure we schedule the next run
                var nextRun = await context.Scheduler.RescheduleJob(context.Trigger.Key,
                                                                    TriggerBuilder
                                                                        .Create()
                                                                        .StartAt(DateTimeOffset.UtcNow.AddSeconds(_settings.GeneralSettings.QueueScannerInterval))
                                                                        .Build(),
                                                                    ct);

                // nextRun is the fire time RescheduleJob returns; for example, with
                // QueueScannerInterval 60 and a scan ending at 10:00:00 UTC, it is about 10:01:00.
                _logger.Debug("Scheduling to run at {nextRun}", nextRun);
            }
        }

        #endregion
    }
}
