/*
 * Autofac module that registers three action factories as singletons. It then scans its own
 * assembly for concrete ActionBase types and their nested delegate types marked with a
 * DelegateFactory attribute. The actions are registered per dependency, with a generated factory
 * for each delegate.
 */
using System;
using System.Linq;
using System.Reflection;
using Autofac;
using Autofac.Builder;
using WelroMex.MVC.Forms.Fields.Translators;
using WelroMex.WebAPI.Actions;
using WelroMex.WebAPI.Core;

namespace WelroMex.Injection
{
    public class WebAPIModule : Autofac.Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<IntegrationsActionFactory>().SingleInstance();
            builder.RegisterType<PageActionFactory>().SingleInstance();
            builder.RegisterType<ScannerActionFactory>().SingleInstance();
            RegisterActionFactories(builder);
        }

        private void RegisterActionFactories(ContainerBuilder builder)
        {
            // ThisAssembly is the assembly holding this module's type, so only actions compiled
            // alongside it are found.
            var types = ThisAssembly.GetTypes().Where(t => !t.IsAbstract).Where(t => t.IsAssignableTo<ActionBase>()).ToArray();

            // A type whose base type is MulticastDelegate is a declared delegate, and both public
            // and non-public nested ones are searched.
            var delegates = types.SelectMany(t => t.GetNestedTypes(BindingFlags.NonPublic | BindingFlags.Public).Where(d => d.BaseType == typeof(MulticastDelegate)).Where(d => d.CustomAttributes.Any(a => a.AttributeType.IsAssignableTo<DelegateFactory>())));


            builder.RegisterTypes(types).InstancePerDependency();
            foreach (var del in delegates)
            {
                // Each generated factory is shared, yet actions are registered per dependency, so
                // every call to it still builds a new action.
                builder.RegisterGeneratedFactory(del).SingleInstance();
            }

            builder.RegisterType<MvcFormFieldCollectionProxy>().InstancePerDependency();
        }
    }
}
