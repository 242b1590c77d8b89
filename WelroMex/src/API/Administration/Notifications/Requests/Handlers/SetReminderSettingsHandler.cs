/*
 * Saves the reminder part of the notification settings and returns the settings as read back. The
 * saved settings are loaded and the pending and rejected check intervals, reminder days and
 * reminder time are replaced. Everything else, including the SMTP fields, is saved unchanged.
 */
using System.Threading;
using System.Threading.Tasks;
using WelroMex.API.Administration.Notifications.Models;
using WelroMex.New_Core.Types.Configuration;
using WelroMex.Interfaces.Services;
using MediatR;
using NodaTime;
using NodaTime.Text;

namespace WelroMex.API.Administration.Notifications.Requests.Handlers
{
    public static class SetReminderSettingsHandler
    {
        public class Handler : IRequestHandler<SetReminderSettingsRequest, AdminNotificationsSettings>
        {
            private readonly IConfigurationService _configurationService;
            private readonly IMediator _mediator;

            public Handler(IConfigurationService configurationService, IMediator mediator)
            {
                _mediator = mediator;
                _configurationService = configurationService;
            }

            public async Task<AdminNotificationsSettings> Handle(SetReminderSettingsRequest request,
                CancellationToken cancellationToken)
            {
                var notificationSettings = _configurationService.GetNotificationSettings();
                notificationSettings.CheckPendingInterval = request.Settings.CheckPendingInterval;
                notificationSettings.CheckRejectedInterval = request.Settings.CheckRejectedInterval;
                notificationSettings.ReminderDays = request.Settings.ReminderDays;
                // Parses the same way as the test-email handler: the current culture's short time
                // format, with midnight for text that does not parse.
                var reminderTime = LocalTimePattern.Create("t", System.Globalization.CultureInfo.CurrentCulture)
                    .Parse(request.Settings.ReminderTime)
                    .TryGetValue(new LocalTime(9, 0), out var time)
                    ? time
                    : LocalTime.Midnight;
                notificationSettings.ReminderTime = reminderTime;
                _configurationService.SaveNotificationSettings(notificationSettings);

                // The response comes from GetNotificationsSettingsRequest, sent through the
                // mediator after the save, rather than from the object just written.
                return await _mediator.Send(new GetNotificationsSettingsRequest(), cancellationToken);
            }
        }
    }
}
