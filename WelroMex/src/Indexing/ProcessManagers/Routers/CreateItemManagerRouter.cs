/*
 * Forwards item Created and Enqueued messages from MassTransit to the create-item process manager
 * receiver. Each message is awaited, so receiver exceptions surface in the consume pipeline.
 */
using System.Threading.Tasks;
using PriraTor.WebApps.Indexing.Domain.Item.Events;
using PriraTor.WebApps.Indexing.Infrastructure.ProcessManagers;
using MassTransit;

namespace WelroMex.Indexing.ProcessManagers.Routers
{
    public class CreateItemManagerRouter : IConsumer<Created>, IConsumer<Enqueued>
    {
        private readonly CreateItemManagerReceiver _receiver;

        public CreateItemManagerRouter(CreateItemManagerReceiver receiver)
        {
            _receiver = receiver;
        }

        public async Task Consume(ConsumeContext<Created> context) =>
            await _receiver.Receive(context.Message);

        public async Task Consume(ConsumeContext<Enqueued> context) =>
            await _receiver.Receive(context.Message);
    }
}
