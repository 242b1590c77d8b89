/*
 * Changes only the service key in the stored authentication settings. It loads the current
 * settings, overwrites ServiceKey from the request and saves them. It then asks the mediator for
 * the settings again, so the response has the same shape as the read handler's, with the password
 * blanked. All other fields in the request's settings are ignored.
 */
using System.Threading;
using System.Threading.Tasks;
using WelroMex.API.Administration.Authentication.Models;
using WelroMex.Interfaces.Services;
using MediatR;

namespace WelroMex.API.Administration.Authentication.Requests
{
    public static class SetAuthenticationServiceKeysHandler
    {
        public class Handler : IRequestHandler<SetAuthenticationServiceKeysRequest, AdminAuthenticationSettings>
        {
            private readonly IConfigurationService _configurationService;
            private readonly IMediator _mediator;

            public Handler(IConfigurationService configurationService, IMediator mediator)
            {
                _mediator = mediator;
                _configurationService = configurationService;
            }

            public async Task<AdminAuthenticationSettings> Handle(SetAuthenticationServiceKeysRequest request, CancellationToken cancellationToken)
            {
                var settings = _configurationService.GetAuthenticationSettings();
                settings.ServiceKey = request.Settings.ServiceKey;
                _configurationService.SaveAuthenticationSettings(settings);

                return await _mediator.Send(new GetAuthenticationSettingsRequest() {}, cancellationToken);
            }
        }
    }
}
