/*
 * Stops background work when the hosting environment asks: it stops the scheduler, then the bus,
 * and unregisters itself once that shutdown task completes.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Hosting;
using Autofac;
using WelroMex.Infrastructure.Scheduler;
using WelroMex.Injection;
using MassTransit;
using Polly;

namespace WelroMex.Infrastructure.Bus
{
    public class IndexingShutdownHandler : IRegisteredObject
    {
        private readonly IBusControl _bus;
        private readonly CancellationTokenSource _cts;
        private Task _shutdownTask;

        public IndexingShutdownHandler(IBusControl bus)
        {
            _bus = bus;
            _cts = new CancellationTokenSource();
        }

        public void Stop(bool immediate)
        {
            if (immediate)
            {
                // An immediate stop cancels the shared token, then blocks for up to 30 seconds on
                // the shutdown task from an earlier call before starting another.
                _cts.Cancel();

                Policy.TimeoutAsync(TimeSpan.FromSeconds(30))
                    .ExecuteAsync(async () => await _shutdownTask)
                    .GetAwaiter().GetResult();
            }

            _shutdownTask = shutdown(_cts.Token)
                .ContinueWith((task) => HostingEnvironment.UnregisterObject(this));
        }

        private async Task shutdown(CancellationToken ct)
        {
            // The scheduler is resolved from the global container at the moment shutdown runs.
            var scheduler = Resolver.Container.Resolve<Scheduler.Scheduler>();
            await scheduler.Stop(ct);
            await _bus.StopAsync(ct);
        }
    }
}
