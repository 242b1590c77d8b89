/*
 * Sets up MediatR on Autofac. It registers MediatR's own types, the validators and security
 * validators, the context objects, and the pre- and post-processors, then the request and
 * notification handlers from this assembly. Last comes the ServiceFactory that MediatR uses to
 * pull handlers and behaviours out of the container. The contravariant source lets a handler
 * written for a base type also serve requests or notifications of derived types.
 */
using Autofac;
using WelroMex.New_Business.Contexts;
using WelroMex.New_Core.Mediator;
using FluentValidation;
using MediatR;
using MediatR.Pipeline;
using System.Linq;
using System.Reflection;

namespace WelroMex.Injection
{
    public class MediatorModule : Autofac.Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            // For example, a registered INotificationHandler<BaseEvent> can then also be resolved
            // for INotificationHandler<DerivedEvent>.
            builder.RegisterSource(new Autofac.Features.Variance.ContravariantRegistrationSource());
            // Registers every type in MediatR's own assembly under its interfaces, which includes
            // the IMediator implementation.
            builder.RegisterAssemblyTypes(typeof(IMediator).GetTypeInfo().Assembly).AsImplementedInterfaces();

            registerValidators(builder);
            registerSecurity(builder);
            registerContextObjects(builder);

            // These open generics are closed for each request and response pair at resolve time,
            // so every request passes through its registered pre- and post-processors.
            builder.RegisterGeneric(typeof(RequestPreProcessorBehavior<,>)).AsImplementedInterfaces();
            builder.RegisterGeneric(typeof(RequestPostProcessorBehavior<,>)).AsImplementedInterfaces();

            builder.RegisterAssemblyTypes(ThisAssembly)
                .Where(t => t.GetInterfaces().Any(i =>
                    i.IsClosedTypeOf(typeof(IRequestPreProcessor<>)) ||
                    i.IsClosedTypeOf(typeof(IRequestPostProcessor<,>))))
                .AsImplementedInterfaces();
            
            builder.RegisterMediatrHandlers(ThisAssembly);

            // The lambda's context is only valid during this resolve, so a lasting
            // IComponentContext is resolved and captured for later calls. TryResolve returns null
            // for an unregistered type instead of throwing.
            builder.Register<ServiceFactory>(context =>
            {
                var c = context.Resolve<IComponentContext>();
                return t => c.TryResolve(t, out var o) ? o : null;
            });
        }

        private void registerContextObjects(ContainerBuilder builder)
        {
            var types = ThisAssembly.GetTypes()
                .Where(t => 
                    t.CustomAttributes.Any(a => a.AttributeType == typeof(ContextObject)));

            // For a generic type the open definition is registered so any closed form can be
            // built. InstancePerRequest shares one instance per web request scope.
            foreach (var type in types)
                builder.RegisterType(type.IsGenericType ? type.GetGenericTypeDefinition() : type)
                    .AsImplementedInterfaces()
                    .InstancePerRequest();
        }

        private void registerSecurity(ContainerBuilder builder)
        {
            // IsClosedTypeOf matches concrete types that close SecurityValidator<> for some
            // request type.
            builder.RegisterAssemblyTypes(ThisAssembly)
                .Where(t => t.IsClosedTypeOf(typeof(SecurityValidator<>)))
                .AsImplementedInterfaces();
        }

        private void registerValidators(ContainerBuilder builder)
        {
            builder.RegisterAssemblyTypes(ThisAssembly)
                .Where(t => t.IsClosedTypeOf(typeof(IValidator<>)))
                .AsImplementedInterfaces();

            // This open RequestValidator<> closes over any request type, so each request gets one
            // without a registration of its own.
            builder.RegisterGeneric(typeof(RequestValidator<>)).AsImplementedInterfaces();
        }
    }
}
