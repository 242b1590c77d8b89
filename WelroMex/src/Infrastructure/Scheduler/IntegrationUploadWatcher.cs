/*
 * Quartz job that polls the integration service for upload task status and applies changes to
 * locally tracked tasks. Each run fetches tasks changed since shortly before the newest local
 * update and copies any new status onto the matching tracked task. It fires that task's success or
 * failure callback, then prunes tasks older than seven days. Every exit path, including the
 * not-configured case and failures, reschedules the job five seconds ahead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using PriraTor.IntegrationServices.Client;
using PriraTor.WebApps.Integrations.EIS;
using WelroMex.Integrations;
using NodaTime;
using Quartz;
using Serilog;
using Serilog.Context;

namespace WelroMex.Infrastructure.Scheduler
{
    [DisallowConcurrentExecution]
    internal class IntegrationUploadWatcher : IJob
    {
        readonly IUploadsRepository _repository;
        readonly IIntegrationService _integrationService;
        /// <summary>
        /// Holds the time of the last completed updateUploads in this process and is null until one
        /// completes. It serves as the fallback lower bound when the repository yields no latest
        /// timestamp.
        /// </summary>
        static Instant? _lastUpdate;

        readonly ILogger _logger = Log.ForContext<IntegrationUploadWatcher>();

        public IntegrationUploadWatcher(IUploadsRepository repository, IIntegrationService integrationService)
        {
            _repository = repository;
            _integrationService = integrationService;
        }

        public async Task Execute(IJobExecutionContext context)
        {
            // Every log event inside this block, including those from Schedule, carries the job
            // key.
            using(LogContext.PushProperty("jobKey", context.JobDetail.Key))
            {
                try
                {
                    if (!eisConfigured())
                    {
                        _logger.Debug("EIS not configured. Skipping upload poll");
                        return;
                    }

                    var uploads = await getUploads(context);

                    // A null result, as returned after an HTTP failure in getUploads, skips
                    // updating, cleanup and the _lastUpdate stamp. The finally block still
                    // reschedules.
                    if (uploads == null)
                    {
                        _logger.Information("Uploads not updated. Task finished");
                        return;
                    }

                    await updateUploads(uploads);

                    cleanOldTasks();

                }
                catch (System.Exception ex)
                {
                    _logger.Warning(ex, "Failed to poll EIS uploads");
                }
                finally
                {
                    await Schedule(context);
                }
            }

        }

        bool eisConfigured()
        {
            return _integrationService.IsConfigured();
        }

        void cleanOldTasks()
        {
            _repository.CleanOlderThan(TimeSpan.FromDays(7));
        }

        Task updateUploads(IEnumerable<UploadTask> uploads)
        {
            foreach (var upload in uploads)
            {
                var task = _repository.GetTask(upload.Id.ToString());

                if (task == null)
                {
                    _logger.Debug("Upload Id:{uploadId} not tacked. Skipping", upload.Id);
                    continue;
                }

                // An unchanged status is skipped. This keeps the 30-second overlap in getUploads
                // from firing a callback again for an entry seen before.
                if (task.Status == upload.StatusCode)
                {
                    _logger.Debug("Upload Id:{uploadId} has not changed", upload.Id);
                    continue;
                }

                task.StatusMessage = upload.StatusMessage;
                // A missing status code from the service is stored as Undefined.
                task.Status = upload.StatusCode ?? UploadTaskStatusCode.Undefined;

                switch (task.Status)
                {
                    case UploadTaskStatusCode.Completed:
                        _logger.Debug("Upload has succeeded. Invoking callback");
                        task.OnSuccess();
                        break;
                    case UploadTaskStatusCode.Failed:
                        _logger.Debug("Upload has failed. Invoking callback");
                        task.OnFailure(task);
                        break;
                    case UploadTaskStatusCode.Undefined:
                    case UploadTaskStatusCode.Initialised:
                    case UploadTaskStatusCode.Processing:
                    case UploadTaskStatusCode.Retrying:
                        _logger.Debug("State changed to {uploadState}. No action required", upload.StatusCode);
                        break;
                    default:
                        // Any status outside the listed values throws out of the loop, and Execute
                        // logs it as a warning. The remaining uploads and the _lastUpdate stamp
                        // are then skipped for this run.
                        throw new ArgumentOutOfRangeException();
                }

            }

            // The stamp is taken even when no upload matched or the list was empty.
            didUpdate();

            return Task.CompletedTask;
        }

        static void didUpdate()
        {
            _lastUpdate = SystemClock.Instance.GetCurrentInstant();
        }

        async Task<IEnumerable<UploadTask>> getUploads(IJobExecutionContext context)
        {
            try
            {
                var ct = context.CancellationToken;

                var latest = _repository.GetTasks(ct).OrderByDescending(t => t.LastUpdated).FirstOrDefault();

                // The lower bound is the newest local LastUpdated minus 30 seconds, else
                // _lastUpdate in UTC minus 30 seconds, else null. For example, a newest task
                // updated at 12:00:30 asks for changes since 12:00:00.
                return await _integrationService.GetUploadTasks(ct, latest?.LastUpdated - TimeSpan.FromSeconds(30) ?? _lastUpdate?.ToDateTimeUtc() - TimeSpan.FromSeconds(30));
            }
            catch (HttpRequestException ex)
            {
                // Only HTTP failures are handled here, and they turn into a null result. Other
                // exceptions reach the catch in Execute.
                _logger.Warning("Failed to get tasks from integrations service. {message}", ex.Message);

                if (ex.InnerException != null)
                {
                    _logger.Debug(ex.InnerException, "Error Details");
                }
            }
            return null;
        }

        async Task Schedule(IJobExecutionContext context)
        {
            var nextRun = await context.Scheduler.RescheduleJob(context.Trigger.Key,
                TriggerBuilder.Create().StartAt(System.DateTimeOffset.UtcNow.AddSeconds(5)).Build(), context.CancellationToken);
            _logger.Debug("Next run: {nextRun}", nextRun);
        }
    }
}
