/*
 * Autofac module wiring the integrations services: the repository and server service are
 * singletons, the client factory lives per lifetime scope, the upload and download facades get
 * Autofac's default per-dependency lifetime, and Endpoint and ApiKeyAuthorisation are built from
 * settings on each resolve.
 */
using Autofac;
using PriraTor.WebApps.Administration.Infrastructure.Models;
using PriraTor.WebApps.Integrations.PriraTor;
using WelroMex.Administration;
using WelroMex.Integrations.Exceptions;

namespace WelroMex.Integrations.Infrastructure
{
    public class IntegrationsModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<IntegrationsRepository>().SingleInstance();
            builder.RegisterType<ClientFactory>().InstancePerLifetimeScope();
            builder.RegisterType<PriraTorServerService>().As<IPriraTorServerService>().SingleInstance();
            builder.RegisterType<PriraTorServerUploadFacade>().As<IPriraTorServerUploadFacade>();
            builder.RegisterType<PriraTorServerDownloadFacade>().As<IPriraTorServerDownloadFacade>();
            builder.Register(context =>
            {
                // A missing cache, a missing integration section or a missing endpoint all end up
                // as null here and throw below.
                var endpointString = context.Resolve<SettingsManager>().Cached?.IntegrationSettings?.Endpoint;

                if (endpointString == null)
                {
                    throw new IntegrationsServiceException("EIS Endpoint is requested, but not configured");
                }
            
                // Only absolute URIs pass; a relative string such as "api/v1" fails TryCreate and
                // throws.
                if (!global::System.Uri.TryCreate(endpointString, global::System.UriKind.Absolute, out var endpointUri))
                {
                    throw new IntegrationsServiceException($"Unable to resolve EIS endpoint {endpointString}");
                }
                var endpoint = new Endpoint(endpointUri);
       

                if (global::System.Uri.IsWellFormedUriString(endpointString, global::System.UriKind.Absolute))
                {
                    endpoint = new Endpoint(new global::System.Uri(endpointString));
                }
            
                return endpoint;
            }).As<Endpoint>().InstancePerDependency();
            // The key comes from a resolved SettingsModel with no null check, so a missing
            // IntegrationSettings section throws NullReferenceException on resolve.
            builder.Register(context => new ApiKeyAuthorisation(context.Resolve<SettingsModel>().IntegrationSettings.ApiKey)).As<ApiKeyAuthorisation>().InstancePerDependency();
        }
    }
}
