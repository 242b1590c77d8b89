using System.Linq;
using Autofac;
using PriraTor.WebApps.Integrations.EIS;
using WelroMex.Integrations;
using WelroMex.WebAPI.Actions;
using WelroMex.WebAPI.Core;

namespace WelroMex.Injection
{
    /// <summary>
    /// The Web API actions, a new one for each request, the factories the page and integration
    /// controllers build them with, and the integration service they call. The same registrations
    /// as in ApiModule and ServicesModule, so that they are there while those modules are not built;
    /// where both load, the one registered last is resolved.
    /// </summary>
    public class WebApiActionsModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            // The integration service the page and integration actions call, as ServicesModule
            // registers it.
            builder.RegisterType<IntegrationService>()
                .As<IIntegrationService>()
                .SingleInstance();

            builder.RegisterType<IntegrationsActionFactory>().SingleInstance();
            builder.RegisterType<PageActionFactory>().SingleInstance();

            builder.RegisterTypes(ThisAssembly.GetTypes()
                    .Where(t => !t.IsAbstract)
                    .Where(t => t.IsAssignableTo<ActionBase>())
                    .ToArray())
                .InstancePerDependency();
        }
    }
}
