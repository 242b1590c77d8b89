/*
 * Checks candidate authentication settings from the request without saving them. Only the Active
 * Directory provider is tested. For it, the handler resolves the Active Directory authentication
 * service from the Autofac lifetime scope and passes it the server address, binding credentials
 * and base OU. Any other provider yields false.
 */
using System.Threading;
using System.Threading.Tasks;
using PriraTor.WebApps.Administration.Infrastructure.Models;
using WelroMex.Authentication.Providers;
using WelroMex.Interfaces.Services;
using PriraTor.WebApps.Util;
using MediatR;
using Autofac;

namespace WelroMex.API.Administration.Authentication.Requests
{
    public static class TestAuthenticationProviderHandler
    {
        public class Handler : IRequestHandler<TestAuthenticationProviderRequest, bool>
        {
            private readonly ILifetimeScope _scope;

            public Handler(ILifetimeScope scope)
            {
                _scope = scope;
            }

            public async Task<bool> Handle(TestAuthenticationProviderRequest request, CancellationToken cancellationToken)
            {
                return test(request);
            }

            private bool test(TestAuthenticationProviderRequest request)
            {
                if (request.Settings.Provider == AuthenticationSettings.AuthenticationProviders.ActiveDirectory)
                {
                    // The service is resolved from the injected scope at call time, so it is only
                    // created when an Active Directory test is actually requested.
                    var adService = _scope.Resolve<ActiveDirectoryAuthenticationService>();
                    var testResult = adService.TestAuthenticationSettings(
                    request.Settings.ServerAddress,
                    request.Settings.BindingUsername,
                    request.Settings.BindingPassword,
                    request.Settings.BaseOU.WhitespaceToNull());
                    return testResult;
                }
                return false;
            }
        }
    }
}
