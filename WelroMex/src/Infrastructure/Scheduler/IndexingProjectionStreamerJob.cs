/*
 * Quartz job that runs one pass of the read-model projection streamer per execution and logs the
 * outcome. On every exit path it replaces the firing trigger with a one-shot trigger one second
 * ahead, so passes follow each other with a one-second gap.
 */
using System;
using System.Threading.Tasks;
using PriraTor.WebApps.Indexing.ReadModel;
using Quartz;
using Serilog;

namespace WelroMex.Infrastructure.Scheduler
{
    internal class IndexingProjectionStreamerJob : IJob
    {
        readonly ProjectionStreamer _streamer;
        readonly ILogger _logger = Log.ForContext<IndexingProjectionStreamerJob>();

        public IndexingProjectionStreamerJob(ProjectionStreamer streamer, CachedFilesUpdater updater)
        {
            _streamer = streamer;
        }
        
        public async Task Execute(IJobExecutionContext context)
        {
            try
            {
                _logger.Debug("Triggering projection interval");

                await _streamer.Project(context.CancellationToken);
                
                _logger.Debug("Projection interval completed");
            }
            catch (OperationCanceledException)
            {
                // A cancelled pass is reported at information level and is not treated as a
                // failure.
                _logger.Information("Projection interval cancelled");
            }
            catch (System.Exception ex)
            {
                _logger.Error(ex, "Projection interval failed");
            }
            finally
            {
                // The new trigger gets a generated key. The next execution sees that key as
                // context.Trigger.Key and replaces it in turn.
                var nextRun = await context.Scheduler.RescheduleJob(context.Trigger.Key,
                    TriggerBuilder.Create().StartAt(System.DateTimeOffset.UtcNow.AddSeconds(1)).Build(),
                    context.CancellationToken);
                _logger.Debug("Scheduling to run at {nextRun}", nextRun);
            }
        }
    }
}
