/*
 * Reads the saved general settings and returns an admin view of them for display. The handler
 * copies three fields and always sets the admin password to null, so the response never carries
 * the stored password.
 */
using System.Threading;
using System.Threading.Tasks;
using WelroMex.API.Administration.GeneralSettings.Models;
using WelroMex.Interfaces.Services;
using MediatR;

namespace WelroMex.API.Administration.GeneralSettings.Requests.Handlers
{
    public static class GetGeneralSettingsHandler
    {
        public class Handler : IRequestHandler<GetGeneralSettingsRequest, GeneralAdminSettings>
        {
            private readonly IConfigurationService _configurationService;

            public Handler(IConfigurationService configurationService)
            {
                _configurationService = configurationService;
            }

            public async Task<GeneralAdminSettings> Handle(GetGeneralSettingsRequest request,
                CancellationToken cancellationToken)
            {
                var settings = _configurationService.GetGeneralSettings();
                // A new object is built rather than returning the stored one, so AdminPassword can
                // be blanked without touching the saved settings.
                var adminSettings = new GeneralAdminSettings
                {
                    AdminPassword = null,
                    OtherAdminUsers = settings.OtherAdminUsers,
                    ShowRiaSearchBox = settings.ShowRiaSearchBox,
                    QueueScannerInterval = settings.QueueScannerInterval
                };

                return adminSettings;
            }
        }
    }
}
