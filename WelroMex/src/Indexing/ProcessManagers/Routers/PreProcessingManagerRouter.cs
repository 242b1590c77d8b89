/*
 * Routes ten event types from MassTransit to the pre-processing item manager receiver, one Consume
 * overload per type. Each overload passes only the message body and awaits the receiver, so the
 * receiver's exceptions fail the consume.
 */
using System.Threading.Tasks;
using PriraTor.WebApps.Indexing.Domain.PreProcessor.Events;
using PriraTor.WebApps.Indexing.Infrastructure.ProcessManagers;
using MassTransit;
using Indexed = PriraTor.WebApps.Indexing.Domain.Item.Events.Indexed;
using Enqueued = PriraTor.WebApps.Indexing.Domain.Item.Events.Enqueued;

namespace WelroMex.Indexing.ProcessManagers.Routers
{
    /// <summary>
    /// A message type is delivered here only if it is listed as an IConsumer interface and also has
    /// a matching Consume overload. Adding a type therefore needs both.
    /// </summary>
    public class
        PreProcessingManagerRouter : IConsumer<Created>,
                                     IConsumer<StageQueued>,
                                     IConsumer<Succeeded>,
                                     IConsumer<Failed>,
                                     IConsumer<Cancelled>,
                                     IConsumer<StageSplit>,
                                     IConsumer<StageStarted>,
                                     IConsumer<Skipped>,
                                     IConsumer<Indexed>,
                                     IConsumer<Enqueued>
    {
        private readonly PreProcessItemManagerReceiver _handler;

        public PreProcessingManagerRouter(PreProcessItemManagerReceiver handler) => _handler = handler;

        public async Task Consume(ConsumeContext<Created> context) => await _handler.Receive(context.Message);

        public async Task Consume(ConsumeContext<StageQueued> context) => await _handler.Receive(context.Message);

        public async Task Consume(ConsumeContext<Succeeded> context) => await _handler.Receive(context.Message);

        public async Task Consume(ConsumeContext<Failed> context) => await _handler.Receive(context.Message);

        public async Task Consume(ConsumeContext<Cancelled> context) => await _handler.Receive(context.Message);

        public async Task Consume(ConsumeContext<StageSplit> context) => await _handler.Receive(context.Message);

        public async Task Consume(ConsumeContext<Skipped> context) => await _handler.Receive(context.Message);

        public async Task Consume(ConsumeContext<Indexed> context) => await _handler.Receive(context.Message);

        public async Task Consume(ConsumeContext<Enqueued> context) => await _handler.Receive(context.Message);

        public async Task Consume(ConsumeContext<StageStarted> context) => await _handler.Receive(context.Message);
    }
}
