/*
 * Mediator message carrying candidate settings for the provider test. The handler answers with a
 * bool instead of a settings object.
 */
using WelroMex.API.Administration.Authentication.Models;
using MediatR;

namespace WelroMex.API.Administration.Authentication.Requests
{
    public class TestAuthenticationProviderRequest:IRequest<bool>
    {
        public TestAuthenticationProviderRequest(AdminAuthenticationSettings settings)
        {
            Settings = settings;
        }
        public AdminAuthenticationSettings Settings { get; }
    }
}
