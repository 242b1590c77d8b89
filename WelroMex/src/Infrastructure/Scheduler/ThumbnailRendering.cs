/*
 * Quartz job that runs the thumbnail dispatcher under the background-worker principal and logs
 * completion, cancellation or failure without rethrowing. In finally it replaces its trigger with
 * a one-shot trigger five seconds after the run ends.
 */
using System;
using System.Threading;
using PriraTor.WebApps.FileManagement.ThumbnailGenerator;
using Quartz;
using Serilog;

namespace WelroMex.Infrastructure.Scheduler
{
    [DisallowConcurrentExecution]
    internal class ThumbnailRendering : IJob
    {
        ThumbnailDispatcher _dispatcher;
        readonly ILogger _logger = Log.ForContext<ThumbnailRendering>();

        public ThumbnailRendering(ThumbnailDispatcher dispatcher)
        {
            _dispatcher = dispatcher;
        }

        public async System.Threading.Tasks.Task Execute(IJobExecutionContext context)
        {
            _logger.Information("Thumbnail rendering started");

            // Code reading Thread.CurrentPrincipal during the run finds the shared
            // background-worker principal with its name and identifier claims.
            Thread.CurrentPrincipal = BackgroundWorkerPrincipal.Instance;

            var ct = context.CancellationToken;

            try
            {
                await _dispatcher.Run(ct);

                _logger.Information("Thumbnail rendering completed");
            }
            catch (OperationCanceledException)
            {
                _logger.Information("Thumbnail rendering cancelled");
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Error occured during thumbnail rendering");
            }
            finally
            {
                // The same token is reused for rescheduling, which happens after every outcome,
                // cancellation included.
                var nextRun = await context.Scheduler.RescheduleJob(context.Trigger.Key,
                    TriggerBuilder.Create().StartAt(System.DateTimeOffset.UtcNow.AddSeconds(5)).Build(), ct);
                _logger.Debug("Scheduling to run at {nextRun}", nextRun);
            }
        }
    }
}
