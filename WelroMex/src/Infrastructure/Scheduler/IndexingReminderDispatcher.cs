/*
 * Quartz job that sends indexing reminders at a configured time of day on configured weekdays.
 * Because of the static _firstRun flag, the first execution in the process only computes the
 * schedule, and later executions call SendReminders. After each run the finally block picks the
 * soonest upcoming configured weekday and time in the system's default zone. It then replaces the
 * trigger with a one-shot trigger at that moment.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using PriraTor.WebApps.Administration.Infrastructure.Models;
using PriraTor.WebApps.Indexing.Notifications;
using NodaTime;
using Quartz;
using Serilog;

namespace WelroMex.Infrastructure.Scheduler
{
    [DisallowConcurrentExecution]
    public class IndexingReminderDispatcher : IJob
    {
        readonly INotificationIssuer _issuer;
        readonly SettingsModel _settings;
        readonly ILogger _logger = Log.ForContext<IndexingReminderDispatcher>();

        /// <summary>
        /// The flag is static so it survives across job instances. It becomes false only after
        /// triggerNextRun has rescheduled, so a run with no valid days leaves it true.
        /// </summary>
        static bool _firstRun = true;

        public IndexingReminderDispatcher(INotificationIssuer issuer, SettingsModel settings)
        {
            _issuer = issuer;
            _settings = settings;
        }

        public async Task Execute(IJobExecutionContext context)
        {
            _logger.Information("Indexing reminder dispatcher executing");

            try
            {

                if (!_firstRun)
                {
                    _logger.Information("Invoking indexing reminders");

                    await _issuer.SendReminders();
                }

            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Failure in sending messages");
                throw;
            }
            finally
            {
                // Ensure that we always reschedule, irrespective of whether something fails
                if (tryGetNextReminders(out var remindAt))
                {
                    // When no configured day parses, no new trigger is created here and the job is
                    // not rescheduled.
                    await triggerNextRun(context, remindAt);
                }
            }

            _logger.Information("Indexing reminder dispatcher finished executing");
        }

        async Task triggerNextRun(IJobExecutionContext context, DateTimeOffset time)
        {
            var nextRun = await context.Scheduler.RescheduleJob(context.Trigger.Key,
                TriggerBuilder.Create().StartAt(time).Build(), context.CancellationToken);

            _logger.Debug("Scheduling to run at {nextRun}", nextRun);

            _firstRun = false;
        }

        bool tryGetNextReminders(out DateTimeOffset remindAt)
        {
            remindAt = default;

            var time = _settings.NotificationSettings.RemindTime;
            var currentTime = new ZonedClock(SystemClock.Instance, DateTimeZoneProviders.Tzdb.GetSystemDefault(), CalendarSystem.Iso).GetCurrentLocalDateTime();

            // Day names are parsed case-insensitively. A name that fails to parse maps to zero
            // (IsoDayOfWeek.None) and is dropped by the next filter.
            var days = _settings.NotificationSettings.RemindDays
                .Select(d => Enum.TryParse<IsoDayOfWeek>(d, true, out var day) ? day : 0)
                .Where(d => d != 0)
                .Select(day =>
                {
                    // For the current day of the week, we check if it has passed the scheduled time
                    // We will extrapolate to the next week if so
                    if(currentTime.DayOfWeek == day)
                    {
                        // Next(day) is strictly after today, so a time already reached today moves
                        // on a week. For example, on Wednesday at 10:00 with RemindTime 09:00, the
                        // Wednesday candidate becomes next Wednesday at 09:00; at 08:00 it stays
                        // today at 09:00.
                        return time <= currentTime.TimeOfDay
                            ? currentTime.Date.Next(day).At(time)
                            : currentTime.Date.At(time);
                    }

                    return currentTime.Date.Next(day).At(time);
                })
                .ToArray();

            if (!days.Any())
            {
                return false;
            }

            // Min takes the soonest candidate. InZoneLeniently shifts a local time skipped by a
            // daylight-saving jump forward, and takes the earlier mapping of an ambiguous one.
            remindAt = days.Min().InZoneLeniently(DateTimeZoneProviders.Tzdb.GetSystemDefault()).ToDateTimeOffset();

            return true;
        }
    }
}
