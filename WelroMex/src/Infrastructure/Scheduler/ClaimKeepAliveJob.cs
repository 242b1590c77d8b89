/*
 * Quartz job that asks ClaimKeepAlive to clean claims and then replaces its own trigger with one
 * firing once, 10 seconds after the run ends. Errors from the clean are logged and swallowed. The
 * reschedule sits in finally, so a failed clean is still retried. The attribute keeps two runs of
 * this job from overlapping.
 */
using System;
using System.Threading.Tasks;
using PriraTor.WebApps.Indexing.Services;
using Quartz;
using Serilog;

namespace WelroMex.Infrastructure.Scheduler;

[DisallowConcurrentExecution]
internal class ClaimKeepAliveJob : IJob
{
    private readonly ClaimKeepAlive _keepAlive;
    private readonly ILogger        _logger = Log.ForContext<ClaimKeepAliveJob>();
    private readonly int            _delay;

    public ClaimKeepAliveJob(ClaimKeepAlive keepAlive)
    {
        _keepAlive = keepAlive;

        // Seconds between the end of one run and the start of the next.
        _delay = 10;
    }

    public async Task Execute(IJobExecutionContext context)
    {
        try
        {
            _logger.Debug("Runner requesting claim clean");

            await _keepAlive.Clean(context.CancellationToken);
            _logger.Debug("Claims cleaned, and released");
        }
        catch (Exception e)
        {
            _logger.Error(e, "Error occurred during claim cleanup");
        }
        finally
        {
            // The new trigger has only a start time, so it fires once; each run scheduling the
            // next is what makes the job repeat.
            var nextClean = await context.Scheduler.RescheduleJob(context.Trigger.Key,
                                                                  TriggerBuilder.Create()
                                                                                .StartAt(DateTimeOffset.UtcNow.AddSeconds(_delay))
                                                                                .Build(),
                                                                  context.CancellationToken);
            _logger.Debug("Scheduling to run claim cleanup at {nextRun}", nextClean);
        }
    }
}
