/*
 * Mediator message carrying posted settings for the "provider" route, stored by reference. The
 * handler's reply is typed AdminAuthenticationSettings.
 */
using WelroMex.API.Administration.Authentication.Models;
using MediatR;

namespace WelroMex.API.Administration.Authentication.Requests
{
    public class SetProviderSettingsRequest:IRequest<AdminAuthenticationSettings>
    {
        public SetProviderSettingsRequest(AdminAuthenticationSettings settings)
        {
            Settings = settings;
        }
        public AdminAuthenticationSettings Settings { get; }
    }
}
