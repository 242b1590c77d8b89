/*
 * Registers API components with Autofac: three action factories and a field configuration factory
 * as shared singletons, every concrete ActionBase type in this assembly as a fresh instance per
 * resolve, and the page field locator strategy. Load finds the action types by reflection, then
 * looks inside each one for nested delegates marked with DelegateFactory. For each of those
 * delegates it registers an Autofac-generated factory, so callers can create actions on demand.
 */
using System.Reflection;
using Autofac;
using Autofac.Builder;
using WelroMex.API.Pages.Shared.Fields.Configuration;
using WelroMex.MVC.Forms.Fields.Translators;
using WelroMex.WebAPI.Actions;
using System;
using System.Linq;
using WelroMex.API.Pages.Shared.Fields;
using WelroMex.WebAPI.Core;

namespace WelroMex.Injection
{
    public class ApiModule : Autofac.Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<IntegrationsActionFactory>().SingleInstance();
            builder.RegisterType<PageActionFactory>().SingleInstance();
            builder.RegisterType<ScannerActionFactory>().SingleInstance();

            builder.RegisterType<FieldConfigurationFactory>()
                .AsImplementedInterfaces()
                .SingleInstance();

            RegisterActionFactories(builder);
            registerPage(builder);
        }

        private void registerPage(ContainerBuilder builder)
        {
            builder.RegisterType<PageServiceFieldLocatorStrategy>()
                .AsImplementedInterfaces();
        }

        private void RegisterActionFactories(ContainerBuilder builder)
        {
            var types = ThisAssembly.GetTypes()
                .Where(t => !t.IsAbstract)
                .Where(t => t.IsAssignableTo<ActionBase>())
                .ToArray();

            // Only nested types that derive directly from MulticastDelegate and carry
            // DelegateFactory, or a subclass of it, are kept. Autofac implements each such
            // delegate by resolving its return type, passing the delegate's arguments in as
            // parameters.
            var delegates = types.SelectMany(t => t.GetNestedTypes(BindingFlags.Public | BindingFlags.NonPublic))
                .Where(d => d.BaseType == typeof(MulticastDelegate) && d.CustomAttributes.Any(a => a.AttributeType.IsAssignableTo<DelegateFactory>()));
            
            // With InstancePerDependency, every resolve and every call of a generated factory
            // builds a new action, so actions never share state.
            builder.RegisterTypes(types)
                .InstancePerDependency();

            foreach (var t in delegates)
                builder.RegisterGeneratedFactory(t).SingleInstance();
            
            builder.RegisterType<MvcFormFieldCollectionProxy>()
                .InstancePerDependency();
        }
    }

    /// <summary>
    /// A marker attribute with no members that can only be placed on delegates;
    /// RegisterActionFactories looks for it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Delegate)]
    class DelegateFactory : Attribute
    {
    }
}
