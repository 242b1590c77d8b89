/*
 * Saves the administrator password and the other admin users into the general settings and leaves
 * the remaining fields as loaded. It returns the saved settings as an API model with the password
 * blanked out.
 */
using WelroMex.Administration;
using WelroMex.Interfaces.Services;
using WelroMex.Integrations;
using WelroMex.New_Core.Types.Configuration;
using System.Threading;
using System.Threading.Tasks;
using MediatR;

namespace WelroMex.API.Administration.GeneralSettings.Requests.Handlers
{
    public static class SetAdministratorSettingsHandler
    {
        public class Handler : IRequestHandler<SetAdministratorSettingsRequest, Models.GeneralAdminSettings>
        {
            private readonly IConfigurationService _configurationService;

            public Handler(IConfigurationService configurationService)
            {
                _configurationService = configurationService;
            }

            public async Task<Models.GeneralAdminSettings> Handle(SetAdministratorSettingsRequest request, CancellationToken cancellationToken)
            {
                // Retrieve the existing general settings
                var settings = _configurationService.GetGeneralSettings();
                settings.AdminPassword = request.Settings.AdminPassword;
                settings.OtherAdminUsers = request.Settings.OtherAdminUsers;
                // The password is cleared only after this save, so the stored settings keep it
                // while the response does not carry it back to the caller.
                _configurationService.SaveGeneralSettings(settings);

                // Create a response finally clearing the admin password
                settings.AdminPassword = null;
                // ShowRiaSearchBox and QueueScannerInterval are echoed from the loaded settings,
                // which this request does not change.
                return new Models.GeneralAdminSettings
                {
                    AdminPassword = settings.AdminPassword,
                    OtherAdminUsers = settings.OtherAdminUsers,
                    ShowRiaSearchBox = settings.ShowRiaSearchBox,
                    QueueScannerInterval = settings.QueueScannerInterval
                };
            }
        }
    }
}
