/*
 * Saves the authentication provider configuration. It loads the current settings and copies the
 * provider, server address, binding user name, password-complexity flag and base OU from the
 * request. It then saves them and returns a fresh read through the mediator. The stored service
 * key is left as it was.
 */
using System.Threading;
using System.Threading.Tasks;
using WelroMex.API.Administration.Authentication.Models;
using WelroMex.Interfaces.Services;
using MediatR;

namespace WelroMex.API.Administration.Authentication.Requests
{
    public static class SetProviderSettingsHandler
    {
        public class Handler : IRequestHandler<SetProviderSettingsRequest, AdminAuthenticationSettings>
        {
            private readonly IConfigurationService _configurationService;
            private readonly IMediator _mediator;

            public Handler(IConfigurationService configurationService, IMediator mediator)
            {
                _mediator = mediator;
                _configurationService = configurationService;
            }

            public async Task<AdminAuthenticationSettings> Handle(SetProviderSettingsRequest request, CancellationToken cancellationToken)
            {

                var settings = _configurationService.GetAuthenticationSettings();

                settings.Provider = request.Settings.Provider;
                settings.ServerAddress = request.Settings.ServerAddress;
                settings.BindingUsername = request.Settings.BindingUsername;
                settings.EnforcePasswordComplexity = request.Settings.EnforcePasswordComplexity;

                // A null or empty password keeps the stored one. The read handler always sends the
                // password back blank, so a form resubmitted without retyping it would otherwise
                // erase the saved password.
                if (!string.IsNullOrEmpty(request.Settings.BindingPassword))
                {
                    settings.BindingPassword = request.Settings.BindingPassword;
                }

                settings.BaseOU = request.Settings.BaseOU;
              
                _configurationService.SaveAuthenticationSettings(settings);

                return await _mediator.Send(new GetAuthenticationSettingsRequest() {}, cancellationToken);
            }
        }
    }
}
