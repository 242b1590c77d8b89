using Autofac;
using Autofac.Integration.Mvc;

namespace WelroMex.Injection
{
    using System;

    /// <summary>
    /// Autofac module providing Identity services to the application
    /// </summary>
    public class AuthenticationModule : Module
    {
        /// <summary>
        /// Override to add registrations to the container.
        /// </summary>
        /// <remarks>
        /// Note that the ContainerBuilder parameter is unique to this module.
        /// </remarks>
        /// <param name="builder">
        /// The builder through which components can be
        /// registered.
        /// </param>
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterFilterProvider();
            // Filter attributes cannot take services through their constructor, so their
            // dependencies arrive by property injection.
            builder.RegisterType<AuthorizeUserAttribute>().PropertiesAutowired();

            // The provider is read from app settings on every resolve, so a changed provider
            // applies to the next dependency without rebuilding the container.
            builder.Register(GetCurrentAuthService).As<IAuthenticationService>().InstancePerDependency();

            // Register all IAuthenticationServices
            builder.RegisterAssemblyTypes(ThisAssembly).Where(t => t.IsAssignableTo<IAuthenticationService>());

            builder.RegisterType<ActiveDirectoryFacade>().As<IActiveDirectoryFacade>().SingleInstance();
        }

        /// <summary>
        /// The concrete services come from the assembly scan in Load; a provider value not listed
        /// here throws.
        /// </summary>
        private IAuthenticationService GetCurrentAuthService(IComponentContext context)
        {
            switch (Startup.AppSetting.AuthenticationSettings.Provider)
            {
                case Helpers.AuthenticationProviders.None:
                    return context.Resolve<NullAuthenticationService>();
                case Helpers.AuthenticationProviders.ActiveDirectory:
                    return context.Resolve<ActiveDirectoryAuthenticationService>();
                case Helpers.AuthenticationProviders.LocalUsers:
                    return context.Resolve<LocalUserAuthenticationService>();
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
