/*
 * Mediator message carrying posted settings for the "keys" route. The handler's reply is typed
 * AdminAuthenticationSettings, the same type as the body.
 */
using WelroMex.API.Administration.Authentication.Models;
using MediatR;

namespace WelroMex.API.Administration.Authentication.Requests
{
    public class SetAuthenticationServiceKeysRequest:IRequest<AdminAuthenticationSettings>
    {
        public SetAuthenticationServiceKeysRequest(AdminAuthenticationSettings settings)
        {
            Settings = settings;
        }
        public AdminAuthenticationSettings Settings { get; }
    }
}
