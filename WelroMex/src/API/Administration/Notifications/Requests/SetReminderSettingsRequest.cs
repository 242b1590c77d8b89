/*
 * MediatR request sent by the reminder endpoint with the posted settings; its handler answers with
 * AdminNotificationsSettings.
 */
using WelroMex.API.Administration.Notifications.Models;
using MediatR;

namespace WelroMex.API.Administration.Notifications.Requests
{
    public class SetReminderSettingsRequest: IRequest<AdminNotificationsSettings>
    {
        public SetReminderSettingsRequest(AdminNotificationsSettings settings)
        {
            Settings = settings;
        }

        public AdminNotificationsSettings Settings { get; }
    }
}
