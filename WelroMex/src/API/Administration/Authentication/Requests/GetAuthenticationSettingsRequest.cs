/*
 * Empty mediator message asking the handler for the current authentication settings as
 * AdminAuthenticationSettings.
 */
using WelroMex.API.Administration.Authentication.Models;
using MediatR;

namespace WelroMex.API.Administration.Authentication.Requests
{
    public class GetAuthenticationSettingsRequest:IRequest<AdminAuthenticationSettings>
    {
        public GetAuthenticationSettingsRequest()
        {
            
        }
    }
}
