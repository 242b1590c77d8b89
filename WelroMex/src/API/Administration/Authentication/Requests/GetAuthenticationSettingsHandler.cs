/*
 * Reads the stored authentication settings and copies them into the admin settings model sent to
 * the front end. Every field is copied except the binding password, which is always returned as an
 * empty string. The two setter handlers send this request after saving, so their responses never
 * carry the password either.
 */
using System.Threading;
using System.Threading.Tasks;
using WelroMex.API.Administration.Authentication.Models;
using WelroMex.Interfaces.Services;
using MediatR;

#pragma warning disable 1998

namespace WelroMex.API.Administration.Authentication.Requests
{
    public static class GetAuthenticationSettingsHandler
    {
        public class Handler : IRequestHandler<GetAuthenticationSettingsRequest, AdminAuthenticationSettings>
        {
            private readonly IConfigurationService _configurationService;

            public Handler(IConfigurationService configurationService)
            {
                _configurationService = configurationService;
            }

            public async Task<AdminAuthenticationSettings> Handle(GetAuthenticationSettingsRequest request, CancellationToken cancellationToken)
            {
                var authSettings = _configurationService.GetAuthenticationSettings();

                var settings = new AdminAuthenticationSettings()
                {
                    Provider = authSettings.Provider,
                    ServerAddress = authSettings.ServerAddress,
                    BindingUsername = authSettings.BindingUsername,
                    BindingPassword = "", // We want to hide the password from the front end!
                    BaseOU = authSettings.BaseOU,
                    ServiceKey = authSettings.ServiceKey,
                    EnforcePasswordComplexity = authSettings.EnforcePasswordComplexity
                };

                return settings;
            }
        }
    }
}
