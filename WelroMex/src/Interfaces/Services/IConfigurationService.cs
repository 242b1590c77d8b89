/*
 * Reads and saves four groups of settings (connector, notification, authentication and general) as
 * Get/Save pairs. It also converts the module's NotificationSettings into the platform model of
 * the same name, which is why that return type is fully qualified.
 */
using WelroMex.New_Core.Types.Configuration;

namespace WelroMex.Interfaces.Services
{
    public interface IConfigurationService
    {
        ConnectorSettings GetConnectorSettings();
        void SaveConnectorSettings(ConnectorSettings newSettings);

        NotificationSettings GetNotificationSettings();
        void SaveNotificationSettings(NotificationSettings settings);

        AuthenticationSettings GetAuthenticationSettings();
        void SaveAuthenticationSettings(AuthenticationSettings settings);
        GeneralSettings GetGeneralSettings();
        void SaveGeneralSettings(GeneralSettings settings);
        PriraTor.WebApps.Administration.Infrastructure.Models.NotificationSettings ConvertNotifcationSettings(NotificationSettings settings);
    }
}
