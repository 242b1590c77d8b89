/*
 * Registers message consumers with Autofac and builds a single in-memory MassTransit bus with four
 * named receive endpoints, each hosting its own consumers. The bus is built once, on first
 * resolve, and shared as both IBusControl and MassTransit's IBus. The shutdown handler registered
 * here later stops the bus through IBusControl.
 */
using Autofac;
using PriraTor.WebApps.Common.Infrastructure.Bus;
using GreenPipes;
using MassTransit;
using MassTransit.AutofacIntegration;
using Serilog;
using PriraTor.WebApps.Forms.Process_Managers;
using PriraTor.WebApps.Indexing;
using PriraTor.WebApps.Indexing.History;
using WelroMex.Indexing;

namespace WelroMex.Infrastructure.Bus
{
    using PriraTor.WebApps.Forms.Notifier;

    internal class BusModule : Autofac.Module
    {
        protected override void Load(ContainerBuilder cb)
        {
            cb.RegisterConsumers(ThisAssembly);
            // From the assembly holding SubmissionProcessManagerRouter, only types whose namespace
            // starts with "PriraTor.WebApps.Forms" are registered; a type with no namespace gives
            // null, which ?? turns into false.
            cb.RegisterConsumers(typeof(SubmissionProcessManagerRouter).Assembly)
                .Where(type => type.Namespace?.StartsWith("PriraTor.WebApps.Forms") ?? false);

            cb.Register(ctx =>
            {
                var bus = MassTransit.Bus.Factory.CreateUsingInMemory(cfg =>
                {
                    cfg.UseSerilog();
                    cfg.UseJsonSerializer();

                    // Retries are turned off, so a consumer that throws fails its message on the
                    // first attempt.
                    cfg.UseRetry(configurator => configurator.None());

                    cfg.ReceiveEndpoint("fileEventListeners", e =>
                    {
                        e.Consumer<FileHistoryWriterListener>(ctx, "message");
                        e.Consumer<FileThumbnailGeneratorListener>(ctx, "message");
                    });

                    cfg.ReceiveEndpoint("forms.triggers", e =>
                    {
		                e.Consumer<FormNotificationListener>(ctx,"message");
                  });

                  cfg.ReceiveEndpoint("forms.processManagers", e =>
                  {
                      e.Consumer<SubmissionProcessManagerRouter >(ctx, c =>
                      {
                          // Only the submission router is held to one message at a time; the
                          // payment router on the same endpoint has no such limit.
                          c.UseConcurrencyLimit(1);
                      }, "message");
                      e.Consumer<PaymentProcessManagerRouter>(ctx, "message");

                  });

                    cfg.ReceiveEndpoint("forms.denormaliser", e =>
                    {
                        // Prefetch and concurrency of 1 make the denormaliser apply events one at
                        // a time.
                        e.PrefetchCount = 1;
                        e.ConcurrentMessageLimit = 1;

                        e.Consumer<FormsDenormaliser>(ctx, "message");
                    });
                });

                return bus;
            })
            .SingleInstance()
            .As<IBusControl>()
            .As<MassTransit.IBus>();

            // TransitBus is the application's own IBus abstraction, separate from the MassTransit
            // IBus registered above.
            cb.RegisterType<TransitBus>().As<PriraTor.WebApps.Common.Infrastructure.Bus.IBus>();
            cb.RegisterType<IndexingShutdownHandler>().SingleInstance();
        }
    }
}
