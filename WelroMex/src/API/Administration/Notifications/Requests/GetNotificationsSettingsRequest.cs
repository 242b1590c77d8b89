/*
 * Parameterless MediatR request whose handler returns the AdminNotificationsSettings.
 */
using WelroMex.API.Administration.Notifications.Models;
using MediatR;

namespace WelroMex.API.Administration.Notifications.Requests
{
    public class GetNotificationsSettingsRequest: IRequest<AdminNotificationsSettings>
    {
    }
}
