/*
 * MediatR request sent by the smtp endpoint with the posted settings; its handler answers with
 * AdminNotificationsSettings.
 */
using WelroMex.API.Administration.Notifications.Models;
using MediatR;

namespace WelroMex.API.Administration.Notifications.Requests
{
    public class SetSmtpSettingsRequest: IRequest<AdminNotificationsSettings>
    {
        public SetSmtpSettingsRequest(AdminNotificationsSettings settings)
        {
            Settings = settings;
        }

        public AdminNotificationsSettings Settings { get; }
    }
}
