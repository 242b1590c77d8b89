/*
 * Quartz job that runs the cached-files updater once per execution and keeps itself going by
 * rescheduling one second after each run, whatever the outcome. Cancellation and other exceptions
 * are logged but not rethrown, so Quartz does not record the run as failed.
 */
using System;
using System.Threading.Tasks;
using PriraTor.WebApps.Indexing.ReadModel;
using Quartz;
using Serilog;

namespace WelroMex.Infrastructure.Scheduler
{
    internal class IndexingReadFilesUpdaterJob : IJob
    {

        readonly CachedFilesUpdater _updater;
        readonly ILogger _logger = Log.ForContext<IndexingReadFilesUpdaterJob>();

        public IndexingReadFilesUpdaterJob(ProjectionStreamer streamer, CachedFilesUpdater updater)
        {
            _updater = updater;

        }

        public async Task Execute(IJobExecutionContext context)
        {
            try
            {
                _logger.Debug("Triggering file update interval");

                await _updater.Run(context.CancellationToken);

                _logger.Debug("File update interval completed");
            }
            catch (OperationCanceledException)
            {
                _logger.Information("Projection interval cancelled");
            }
            catch (System.Exception ex)
            {
                _logger.Error(ex, "Projection interval failed");
            }
            finally
            {
                // Rescheduling sits in finally, so it follows success, cancellation and failure
                // alike. The one-second delay is measured from when the run ended, not from when
                // it began.
                var nextRun = await context.Scheduler.RescheduleJob(context.Trigger.Key,
                    TriggerBuilder.Create().StartAt(System.DateTimeOffset.UtcNow.AddSeconds(1)).Build(),
                    context.CancellationToken);
                _logger.Debug("Scheduling to run at {nextRun}", nextRun);
            }
        }
    }
}
