using System;
using Autofac;
using WelroMex.Integrations;
using WelroMex.Models;

namespace WelroMex.Injection
{
    /// <summary>
    /// Autofac module providing integration services for use by lower api.
    /// </summary>
    public class IntegrationsModule : Module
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
            // One repository is shared for the container's whole lifetime.
            builder.RegisterType<IntegrationsRepository>().SingleInstance();

            builder.RegisterType<ClientFactory>().InstancePerDependency();

            // Built per dependency, so each resolve rereads the endpoint from the current
            // settings.
            builder.Register(
            context =>
            {
                var settings = context.Resolve<SettingsModel>();

                // Overwrite potential legacy value of null for integration settings.
                if (settings.IntegrationSettings == null)
                {
                    // Saving the defaults persists them, so later resolves find non-null
                    // integration settings.
                    settings.IntegrationSettings = IntegrationSettings.Default;
                    settings.SaveSettings();
                }

                var integrationSettings = settings.IntegrationSettings;

                // Base endpoint (default)
                if (!Uri.TryCreate(integrationSettings.Endpoint, UriKind.Absolute, out var uri))
                {
                    // The endpoint must parse as an absolute URI; a missing or relative value
                    // stops resolution.
                    throw new Exception("Bad Configuration");
                }
                var ep = new Endpoint(uri, false);
                // If the string is also well formed, the endpoint is rebuilt from a fresh Uri of
                // the same string; otherwise the leniently parsed one is kept.
                if (Uri.IsWellFormedUriString(integrationSettings.Endpoint, UriKind.Absolute))
                {
                    ep = new Endpoint(new Uri(integrationSettings.Endpoint), false);
                }
                return ep;
            }).As<Endpoint>().InstancePerDependency();

            // Credentials for using endpoint
            builder.Register(context => new ApiKeyAuthorisation(context.Resolve<SettingsModel>().IntegrationSettings.ApiKey)).As<ApiKeyAuthorisation>().InstancePerDependency();
        }
    }
}
