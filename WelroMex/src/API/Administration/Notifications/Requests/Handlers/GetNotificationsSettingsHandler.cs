/*
 * Reads the saved notification settings and turns them into the admin form model. The port text
 * becomes a number and the reminder time becomes short-time text in the current culture. The SMTP
 * password is always sent back as null, so the stored password never reaches the caller.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using WelroMex.API.Administration.Notifications.Models;
using WelroMex.New_Core.Types.Configuration;
using WelroMex.Interfaces.Services;
using MediatR;
using NodaTime.Text;

namespace WelroMex.API.Administration.Notifications.Requests.Handlers
{
    public static class GetNotificationsSettingsHandler
    {
        public class Handler : IRequestHandler<GetNotificationsSettingsRequest, AdminNotificationsSettings>
        {
            private readonly IConfigurationService _configurationService;

            public Handler(IConfigurationService configurationService)
            {
                _configurationService = configurationService;
            }

            public async Task<AdminNotificationsSettings> Handle(GetNotificationsSettingsRequest request,
                CancellationToken cancellationToken)
            {
                var notificationSettings = _configurationService.GetNotificationSettings();

                // Convert.ToInt32 turns a null port into 0 and throws on text that is not a
                // number. The "t" pattern writes the culture's short time, for example 9:00 as
                // "9:00 AM" under en-US. The test-send handler parses the same pattern, so this
                // text reads back correctly only while the server culture stays the same.
                return new AdminNotificationsSettings
                {
                    SmtpHostName = notificationSettings.SmtpHostName,
                    SmtpPort = Convert.ToInt32(notificationSettings.SmtpPort),
                    SmtpSecurity = notificationSettings.SmtpSecurity,
                    SmtpUsername = notificationSettings.SmtpUsername,
                    SmtpPassword = null,
                    SmtpFromAdddress = notificationSettings.SmtpFromAdddress,
                    EmailUrl = notificationSettings.EmailUrl,
                    CheckPendingInterval = notificationSettings.CheckPendingInterval,
                    CheckRejectedInterval = notificationSettings.CheckRejectedInterval,
                    TemplateDirectory = notificationSettings.TemplateDirectory,
                    ReminderDays = notificationSettings.ReminderDays,
                    ReminderTime = LocalTimePattern.Create("t", System.Globalization.CultureInfo.CurrentCulture)
                        .Format(notificationSettings.ReminderTime)
                };
            }
        }
    }
}
