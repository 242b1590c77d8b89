/*
 * Starts the Quartz scheduler, registers the application's background jobs each with its own
 * trigger, and later interrupts and shuts them down. Start schedules the jobs one after another;
 * some fire at once and others are delayed by 15 to 60 seconds. Only the queue watcher and
 * thumbnail rendering jobs get fixed keys; the rest take keys that Quartz generates, which is why
 * Stop can address the queue watcher by name.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using PriraTor.WebApps.Forms.Notifier;
using WelroMex.Indexing;
using Quartz;

namespace WelroMex.Infrastructure.Scheduler
{
    using PriraTor.WebApps.Monitoring;
    using PriraTor.WebApps.Indexing.Processing;

    public class Scheduler
    {
        private readonly IScheduler _scheduler;

        public Scheduler(IScheduler scheduler)
        {
            _scheduler = scheduler;
        }

        public async Task Start(CancellationToken ct)
        {
            // The scheduler is started before any job is added, so a StartNow trigger can fire as
            // soon as its job is scheduled.
            await _scheduler.Start(ct);

            // If ct is cancelled part way through, the jobs already added stay scheduled.
            await startQueueWatcher(ct, _scheduler);
            await startThumbnailRendering(ct, _scheduler);
            await startUploadWatcher(ct, _scheduler);
            await startNotifications(ct, _scheduler);
            await startReminders(ct, _scheduler);
            await startIndexingThumbnailGenerator(ct, _scheduler);
            await startFormsSessionCleaner(ct, _scheduler);
            await startClaimKeepAlive(ct, _scheduler);
            await startSmtpProcessing(ct, _scheduler);
            await startIndexingProjectionStreamer(ct, _scheduler);
            await startIndexingProcessManagerStreamer(ct, _scheduler);
            await startIndexingReadFiles(ct, _scheduler);
        }

        public async Task Stop(CancellationToken ct)
        {
            // Interrupting cancels the token that Quartz gives a running job, which
            // IndexingQueueWatcher passes into its scan; a key with no running job has nothing to
            // interrupt.
            await _scheduler.Interrupt(JobKey.Create("queueWatcher"), ct);
            await _scheduler.Interrupt(JobKey.Create("indexingProcessRestart"), ct);
            // waitForJobsToComplete makes shutdown wait for any jobs still running after the
            // interrupts.
            await _scheduler.Shutdown(waitForJobsToComplete: true, cancellationToken: ct);
        }

        private static async Task startUploadWatcher(CancellationToken ct, IScheduler scheduler)
        {
            var job = JobBuilder.CreateForAsync<IntegrationUploadWatcher>()
                .Build();

            // A trigger with no schedule fires once, so this job runs a single time right after
            // being added.
            var trigger = TriggerBuilder.Create().StartNow().Build();

            await scheduler.ScheduleJob(job, trigger, ct);
        }

        private static async Task startQueueWatcher(CancellationToken ct, IScheduler scheduler)
        {
            var job = JobBuilder.CreateForAsync<IndexingQueueWatcher>()
                .WithIdentity("queueWatcher")
                .Build();

            // DateTimeOffset.Now plus 30 seconds is the same instant as UtcNow plus 30, so mixing
            // local and UTC times across these methods does not shift any start. After its first
            // run, the queue watcher reschedules itself.
            var trigger = TriggerBuilder.Create().StartAt(DateTimeOffset.Now + TimeSpan.FromSeconds(30)).Build();

            await scheduler.ScheduleJob(job, trigger, ct);
        }

        private static async Task startThumbnailRendering(CancellationToken ct, IScheduler scheduler)
        {
            var job = JobBuilder.CreateForAsync<ThumbnailRendering>()
                .WithIdentity("thumbnailRendering")
                .Build();

            // Keyed "thumbnailRendering" and fired once, 15 seconds after scheduling.
            var trigger = TriggerBuilder.Create().StartAt(DateTimeOffset.Now + TimeSpan.FromSeconds(15)).Build();

            await scheduler.ScheduleJob(job, trigger, ct);
        }

        private static async Task startNotifications(CancellationToken ct, IScheduler scheduler)
        {
            var job = JobBuilder.CreateForAsync<IndexingNotificationDispatcher>()
                .Build();

            // Fires once, 40 seconds after scheduling.
            var trigger = TriggerBuilder.Create().StartAt(DateTimeOffset.Now + TimeSpan.FromSeconds(40)).Build();

            await scheduler.ScheduleJob(job, trigger, ct);
        }

        private static async Task startReminders(CancellationToken ct, IScheduler scheduler)
        {
            var job = JobBuilder.CreateForAsync<IndexingReminderDispatcher>().Build();

            var trigger = TriggerBuilder.Create().StartNow().Build();

            await scheduler.ScheduleJob(job, trigger, ct);
        }

        private static async Task startIndexingThumbnailGenerator(CancellationToken ct, IScheduler scheduler)
        {
            var job = JobBuilder.CreateForAsync<IndexingThumbnailGenerator>()
                .Build();

            // The first run comes 60 seconds after scheduling, then every hour with no end; for
            // example, scheduled at 09:00:00, it runs at 09:01:00, 10:01:00 and so on.
            var trigger = TriggerBuilder.Create()
                .StartAt(DateTimeOffset.Now + TimeSpan.FromSeconds(60))
                .WithSimpleSchedule(builder =>
                {
                    builder.WithIntervalInHours(1).RepeatForever();
                })
                .Build();

            await scheduler.ScheduleJob(job, trigger, ct);
        }

        private static async Task startFormsSessionCleaner(CancellationToken ct, IScheduler scheduler)
        {
            var job = JobBuilder.CreateForAsync<FormSessionCleaner>()
                .Build();

            // A daily time interval schedule that fires hourly, not before a minute from now, with
            // no time-of-day bounds set.
            var startTime = DateTimeOffset.UtcNow.AddMinutes(1);
            var trigger = TriggerBuilder.Create()
                .StartAt(startTime)
                .WithDailyTimeIntervalSchedule(builder =>
                {
                    builder.WithIntervalInHours(1);
                }).Build();

            await scheduler.ScheduleJob(job, trigger, ct);
        }

        private static async Task startClaimKeepAlive(CancellationToken ct, IScheduler scheduler)
        {
            var job = JobBuilder.CreateForAsync<ClaimKeepAliveJob>()
                .Build();

            var trigger = TriggerBuilder.Create()
                .StartNow()
                .WithDailyTimeIntervalSchedule(builder =>
                {
                    // Fires every 10 seconds through the day from when it is added.
                    builder.WithIntervalInSeconds(10);
                }).Build();

            await scheduler.ScheduleJob(job, trigger, ct);
        }

        private static async Task startSmtpProcessing(CancellationToken ct, IScheduler scheduler)
        {
            var job = JobBuilder.CreateForAsync<SmtpProcessorJob>()
                .Build();

            var trigger = TriggerBuilder.Create()
                .StartNow()
                .WithDailyTimeIntervalSchedule(builder =>
                {
                    // Uses the same 10-second daily interval schedule as the claim keep-alive job.
                    builder.WithIntervalInSeconds(10);
                }).Build();

            await scheduler.ScheduleJob(job, trigger, ct);
        }

        private static async Task startIndexingProjectionStreamer(CancellationToken cancellationToken, IScheduler scheduler)
        {
            var job = JobBuilder.CreateForAsync<IndexingProjectionStreamerJob>()
                .Build();

            // This job and the two below each fire once, immediately.
            var trigger = TriggerBuilder.Create()
                .StartNow()
                .Build();

            await scheduler.ScheduleJob(job, trigger, cancellationToken);


        }

        private static async Task startIndexingProcessManagerStreamer(CancellationToken cancellationToken, IScheduler scheduler)
        {
            var job = JobBuilder.CreateForAsync<IndexingProcessManagerStreamerJob>()
                .Build();

            var trigger = TriggerBuilder.Create()
                .StartNow()
                .Build();

            await scheduler.ScheduleJob(job, trigger, cancellationToken);
        }

        private static async Task startIndexingReadFiles(CancellationToken cancellationToken, IScheduler scheduler)
        {
            var job = JobBuilder.CreateForAsync<IndexingReadFilesUpdaterJob>()
                .Build();
 
            var trigger = TriggerBuilder.Create()
                .StartNow()
                .Build();

            await scheduler.ScheduleJob(job, trigger, cancellationToken);
        }

    }
}
