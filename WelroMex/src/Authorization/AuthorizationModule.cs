using System.Linq;
using Autofac;
using PriraTor.WebApps.Authentication;
using PriraTor.WebApps.Authorization;
using WelroMex.Authorization.Impl;

namespace WelroMex.Authorization
{
	public class AuthorizationModule : Module
    {
        public AuthorizationModule() { }

        protected override void Load(ContainerBuilder builder)
        {
			// Core implementation for checking permissions by executing checkers
			builder.RegisterType<IntrospectivePermissionsService>().Named<IPermissionsService>("permission");

			// Legacy converter
			builder.RegisterType<LegacyPermissionsRepository>().AsImplementedInterfaces();

			// Legacy permission providers
			builder.RegisterAssemblyTypes(ThisAssembly).Where(type => type.IsAssignableTo<ILegacyPermissionProvider>()).AsImplementedInterfaces();

			// Executors (instance factories) and their instances
			builder.RegisterAssemblyTypes(ThisAssembly).Where(type => type.IsAssignableTo<IPermissionExecutor>()).AsImplementedInterfaces();
			// Instances are registered as themselves so each executor can resolve its own concrete
			// instance type.
			builder.RegisterAssemblyTypes(ThisAssembly).Where(type => type.IsAssignableTo<IPermissionExecutorInstance>()).AsSelf();

			//	Add caching around permission operations
			builder.RegisterDecorator<IPermissionsService>((context, service) => new CachedPermissionService(service), "permission").InstancePerLifetimeScope();
		}
    }
}
