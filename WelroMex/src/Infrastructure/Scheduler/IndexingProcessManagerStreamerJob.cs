/*
 * Quartz job that runs one projection pass of the process-manager streamer. It then chains itself
 * by replacing the firing trigger with a one-shot trigger one second later. Failures and
 * cancellation are only logged, so a failed pass does not stop the chain.
 */
using System;
using System.Threading.Tasks;
using PriraTor.WebApps.Indexing.Infrastructure.ProcessManagers;
using Quartz;
using Serilog;

namespace WelroMex.Infrastructure.Scheduler
{
    internal class IndexingProcessManagerStreamerJob : IJob
    {
        readonly ProcessManagerStreamer _streamer;
        readonly ILogger _logger = Log.ForContext<IndexingProcessManagerStreamerJob>();

        public IndexingProcessManagerStreamerJob(ProcessManagerStreamer streamer)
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
                // Cancellation through the job's token is logged at information level rather than
                // as an error.
                _logger.Information("Projection interval cancelled");
            }
            catch (System.Exception ex)
            {
                // Swallowing the exception keeps Quartz from seeing a failed run, and the finally
                // block still sets up the next pass.
                _logger.Error(ex, "Projection interval failed");
            }
            finally
            {
                var nextRun = await context.Scheduler.RescheduleJob(context.Trigger.Key,
                    TriggerBuilder.Create().StartAt(System.DateTimeOffset.UtcNow.AddSeconds(1)).Build(),
                    context.CancellationToken);
                _logger.Debug("Scheduling to run at {nextRun}", nextRun);
            }
        }
    }
}
