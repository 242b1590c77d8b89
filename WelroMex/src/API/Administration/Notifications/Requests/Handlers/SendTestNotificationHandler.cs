/*
 * Sends a test email using notification settings taken from the admin form, without saving them.
 * The saved settings are loaded and the form's SMTP, reminder and template values are laid over
 * them, so the test uses the values entered on the form. Any exception from building the settings
 * or sending is caught and turned into a false result.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using WelroMex.API.Administration.Notifications.Models;
using WelroMex.New_Core.Types.Configuration;
using WelroMex.Interfaces.Services;
using WelroMex.New_Core.Interfaces.Services;
using MediatR;
using NodaTime;
using NodaTime.Text;

namespace WelroMex.API.Administration.Notifications.Requests.Handlers
{
    public static class SendTestNotificationHandler
    {
        public class Handler : IRequestHandler<SendTestNotificationRequest, bool>
        {
            private readonly IConfigurationService _configurationService;
            private readonly ISmtpService _smtpService;

            public Handler(IConfigurationService configurationService, ISmtpService smtpService)
            {
                _configurationService = configurationService;
                _smtpService = smtpService;
            }

            public async Task<bool> Handle(SendTestNotificationRequest request, CancellationToken cancellationToken)
            {
                // A reminder time that does not parse does not end up here, since parsing falls
                // back to midnight. An exception thrown by the send does, and it yields false.
                try
                {
                    var emailaddress = request.Settings.TestEmailAddress;
                    var notificationSettings = CreateNotificationsSettings(request.Settings);
                    _smtpService.SendTestEmail(notificationSettings, emailaddress);
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }

            private NotificationSettings CreateNotificationsSettings(AdminNotificationsSettings model)
            {
                // The saved settings supply the starting object. Only the fields set below are
                // replaced, so anything else keeps its saved value.
                var notificationSettings = _configurationService.GetNotificationSettings();
                // An empty password means keep the saved one, so the test can run without the user
                // retyping it; a test against another host gets no saved password, only an empty one.
                notificationSettings.SmtpPassword = !string.IsNullOrEmpty(model.SmtpPassword)
                    ? model.SmtpPassword
                    : string.Equals(model.SmtpHostName, notificationSettings.SmtpHostName, StringComparison.OrdinalIgnoreCase)
                        ? notificationSettings.SmtpPassword
                        : string.Empty;

                notificationSettings.CheckPendingInterval = model.CheckPendingInterval;
                notificationSettings.CheckRejectedInterval = model.CheckRejectedInterval;
                notificationSettings.EmailUrl = model.EmailUrl;
                notificationSettings.SmtpFromAdddress = model.SmtpFromAdddress;
                notificationSettings.SmtpSecurity = model.SmtpSecurity;
                notificationSettings.SmtpHostName = model.SmtpHostName;
                // The port is stored in its string form.
                notificationSettings.SmtpPort = model.SmtpPort.ToString();
                notificationSettings.SmtpUsername = model.SmtpUsername;
                notificationSettings.TemplateDirectory = model.TemplateDirectory;
                notificationSettings.ReminderDays = model.ReminderDays;
                // The "t" pattern is the short time format of the current culture, so under en-US
                // "9:30 AM" gives 09:30. TryGetValue returns false for text that does not parse,
                // and the conditional then picks midnight.
                var reminderTime = LocalTimePattern.Create("t", System.Globalization.CultureInfo.CurrentCulture)
                    .Parse(model.ReminderTime)
                    .TryGetValue(new LocalTime(9, 0), out var time)
                    ? time
                    : LocalTime.Midnight;
                notificationSettings.ReminderTime = reminderTime;
                return notificationSettings;
            }
        }
    }
}
