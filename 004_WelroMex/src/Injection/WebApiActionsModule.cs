using System.Linq;
using Autofac;
using WelroMex.WebAPI.Actions;
using WelroMex.WebAPI.Core;

namespace WelroMex.Injection
{
    /// <summary>
    /// The Web API actions, a new one for each request, the factories the page and integration
    /// controllers build them with. The same registrations as in ApiModule, so that they are there
    /// while that module is not built.
    /// </summary>
    public class WebApiActionsModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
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
