/*
 * Saves the SMTP part of the notification settings and returns the settings as read back through
 * GetNotificationsSettingsRequest. Host, port, security, user name, sender address and email URL
 * are always replaced, while reminder fields keep their saved values.
 */
using System.Threading;
using System.Threading.Tasks;
using WelroMex.API.Administration.Notifications.Models;
using WelroMex.New_Core.Types.Configuration;
using WelroMex.Interfaces.Services;
using MediatR;

namespace WelroMex.API.Administration.Notifications.Requests.Handlers
{
    public static class SetSmtpSettingsHandler
    {
        public class Handler : IRequestHandler<SetSmtpSettingsRequest, AdminNotificationsSettings>
        {
            private readonly IConfigurationService _configurationService;
            private readonly IMediator _mediator;

            public Handler(IConfigurationService configurationService, IMediator mediator)
            {
                _mediator = mediator;
                _configurationService = configurationService;
            }

            public async Task<AdminNotificationsSettings> Handle(SetSmtpSettingsRequest request,
                CancellationToken cancellationToken)
            {
                var notificationSettings = _configurationService.GetNotificationSettings();
                notificationSettings.SmtpHostName = request.Settings.SmtpHostName;
                notificationSettings.SmtpPort = request.Settings.SmtpPort.ToString();
                notificationSettings.SmtpSecurity = request.Settings.SmtpSecurity;
                notificationSettings.SmtpUsername = request.Settings.SmtpUsername;
                // A null or empty password keeps the saved one, so the form can be submitted
                // without retyping it. Unlike the test-email handler, this holds even when the
                // host name changes.
                if (!string.IsNullOrEmpty(request.Settings.SmtpPassword))
                {
                    notificationSettings.SmtpPassword = request.Settings.SmtpPassword;
                }

                notificationSettings.SmtpFromAdddress = request.Settings.SmtpFromAdddress;
                notificationSettings.EmailUrl = request.Settings.EmailUrl;
                _configurationService.SaveNotificationSettings(notificationSettings);

                return await _mediator.Send(new GetNotificationsSettingsRequest(), cancellationToken);
            }
        }
    }
}
