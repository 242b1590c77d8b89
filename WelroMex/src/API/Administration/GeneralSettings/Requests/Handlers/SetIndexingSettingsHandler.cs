/*
 * Saves the queue scanner interval and the RIA search box flag into the general settings and
 * leaves the password and other admin users as loaded. It returns the saved settings with
 * AdminPassword set to null.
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
    public static class SetIndexingSettingsHandler
    {
        public class Handler : IRequestHandler<SetIndexingSettingsRequest, Models.GeneralAdminSettings>
        {
            private readonly IConfigurationService _configurationService;

            public Handler(IConfigurationService configurationService)
            {
                _configurationService = configurationService;
            }

            public async Task<Models.GeneralAdminSettings> Handle(SetIndexingSettingsRequest request, CancellationToken cancellationToken)
            {
                // Retrieve the existing general settings
                var settings = _configurationService.GetGeneralSettings();
                // Only these two fields come from the request, and the rest of the loaded settings
                // object is written back unchanged by the save below.
                settings.QueueScannerInterval = request.Settings.QueueScannerInterval;
                settings.ShowRiaSearchBox = request.Settings.ShowRiaSearchBox;
                // The response below reuses the saved object but sets AdminPassword to null
                // directly, so the stored password is not returned to the caller.
                _configurationService.SaveGeneralSettings(settings);

                // Create a response finally clearing the admin password
                return new Models.GeneralAdminSettings
                {
                    AdminPassword = null,
                    OtherAdminUsers = settings.OtherAdminUsers,
                    ShowRiaSearchBox = settings.ShowRiaSearchBox,
                    QueueScannerInterval = settings.QueueScannerInterval
                };
            }
        }
    }
}
