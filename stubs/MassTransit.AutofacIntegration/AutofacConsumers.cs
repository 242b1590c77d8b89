// Stand-in for MassTransit's Autofac integration package, which no registry here serves: consumers are
// registered in the container and each message is consumed by an instance resolved from a lifetime scope
// of its own. Own code, written from the site's calls.
using System;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Autofac;
using Autofac.Builder;
using Autofac.Features.Scanning;
using GreenPipes;
using MassTransit.ConsumeConfigurators;

namespace MassTransit.AutofacIntegration
{
    public static class AutofacConsumerRegistration
    {
        /// <summary>
        /// Every concrete consumer class of the assembly, as itself.
        /// </summary>
        public static IRegistrationBuilder<object, ScanningActivatorData, DynamicRegistrationStyle> RegisterConsumers(this ContainerBuilder builder, params Assembly[] assemblies)
        {
            return builder.RegisterAssemblyTypes(assemblies)
                .Where(t => typeof(IConsumer).IsAssignableFrom(t) && !t.IsAbstract)
                .AsSelf();
        }
    }

    public class AutofacConsumerFactory<TConsumer> : IConsumerFactory<TConsumer> where TConsumer : class
    {
        private readonly ILifetimeScope _scope;
        private readonly string _name;

        public AutofacConsumerFactory(ILifetimeScope scope, string name)
        {
            _scope = scope;
            _name = name;
        }

        public async Task Send<TMessage>(ConsumeContext<TMessage> context, IPipe<ConsumerConsumeContext<TConsumer, TMessage>> next) where TMessage : class
        {
            using (var scope = _scope.BeginLifetimeScope(_name))
                await next.Send(new MassTransit.Context.ConsumerConsumeContextScope<TConsumer, TMessage>(context, scope.Resolve<TConsumer>()));
        }

        public void Probe(ProbeContext context)
        {
            context.CreateConsumerFactoryScope<TConsumer>("autofac");
        }
    }
}

namespace MassTransit
{
    using MassTransit.AutofacIntegration;
    using MassTransit.ConsumeConfigurators;

    public static class AutofacReceiveEndpointExtensions
    {
        /// <summary>
        /// Consumes with instances of <typeparamref name="TConsumer"/> resolved per message from a lifetime
        /// scope named <paramref name="name"/> of the container.
        /// </summary>
        public static void Consumer<TConsumer>(this IReceiveEndpointConfigurator configurator, IComponentContext context, string name = "message")
            where TConsumer : class, IConsumer
        {
            configurator.Consumer(new AutofacConsumerFactory<TConsumer>(context.Resolve<ILifetimeScope>(), name));
        }

        public static void Consumer<TConsumer>(this IReceiveEndpointConfigurator configurator, IComponentContext context, Action<IConsumerConfigurator<TConsumer>> configure, string name = "message")
            where TConsumer : class, IConsumer
        {
            configurator.Consumer(new AutofacConsumerFactory<TConsumer>(context.Resolve<ILifetimeScope>(), name), configure);
        }
    }
}
