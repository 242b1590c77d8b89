/*
 * Plugs authentication into an Autofac container. Each resolve of IAuthenticationService runs
 * GetCurrentAuthService, which reads the cached settings and resolves the provider class for the
 * configured provider, so the choice follows the settings at the time of each resolve. The
 * assembly's authentication services are registered by their own type so that factory can resolve
 * them. The directory facade is shared as one instance, and the permission resolver lives for one
 * lifetime scope.
 */
using Autofac;
using Autofac.Integration.Mvc;
using System;
using PriraTor.WebApps.Administration.Infrastructure.Models;
using PriraTor.WebApps.Authentication;
using WelroMex.Authentication.Providers;
using WelroMex.Administration;
using System.Web.Mvc;

namespace WelroMex.Authentication
{
    /// <summary>
    /// Registers services against the DI container.
    /// </summary>
    public class AuthenticationModule : Module
    {
        /// <summary>
        /// Registers all services and router injectable components.
        /// </summary>
        /// <param name="builder">The container builder to register against.</param>
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterFilterProvider();

            builder.Register(GetCurrentAuthService).As<IAuthenticationService>().InstancePerDependency();

            // Registers the concrete services as themselves, which is what the Resolve calls in
            // GetCurrentAuthService ask for.
            builder.RegisterAssemblyTypes(ThisAssembly)
                .Where(t => t.IsAssignableTo<IAuthenticationService>());

            builder.RegisterType<ActiveDirectoryFacade>().As<IActiveDirectoryFacade>().SingleInstance();

            builder.RegisterType<PermissionResolver>().AsImplementedInterfaces().InstancePerLifetimeScope();
        }

        private IAuthenticationService GetCurrentAuthService(IComponentContext context)
        {
            var settings = context.Resolve<SettingsManager>().Cached;

            switch (settings.AuthenticationSettings
                .Provider)
            {
                case AuthenticationSettings.AuthenticationProviders.None:
                    return context.Resolve<BasicAuthenticationService>();

                case AuthenticationSettings.AuthenticationProviders.ActiveDirectory:
                    return context.Resolve<ActiveDirectoryAuthenticationService>();

                case AuthenticationSettings.AuthenticationProviders.LocalUsers:
                    return context.Resolve<LocalUserAuthenticationService>();

                default:
                    // A provider value other than the three handled ones makes the resolve fail
                    // instead of falling back to a default.
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
