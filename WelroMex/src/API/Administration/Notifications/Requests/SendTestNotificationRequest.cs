/*
 * MediatR request carrying the settings to use for a test notification; its handler answers with a
 * bool.
 */
using WelroMex.API.Administration.Notifications.Models;
using MediatR;

namespace WelroMex.API.Administration.Notifications.Requests
{
    public class SendTestNotificationRequest: IRequest<bool>
    {
        public AdminNotificationsSettings Settings { get; }

        public SendTestNotificationRequest(AdminNotificationsSettings settings)
        {
            Settings = settings;
        }
    }
}
