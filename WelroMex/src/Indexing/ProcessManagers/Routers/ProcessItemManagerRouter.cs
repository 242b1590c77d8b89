/*
 * Routes processor lifecycle events from MassTransit to the process-item manager receiver. Each
 * Consume overload hands over the message body and returns the receiver's task.
 */
using System.Threading.Tasks;
using PriraTor.WebApps.Indexing.Domain.Processor.Events;
using PriraTor.WebApps.Indexing.Infrastructure.ProcessManagers;
using MassTransit;

namespace WelroMex.Indexing.ProcessManagers.Routers
{
    public class
        ProcessItemManagerRouter : IConsumer<Created>,
                                   IConsumer<Started>,
                                   IConsumer<StageStarted>,
                                   IConsumer<StageCompleted>,
                                   IConsumer<StageFailed>,
                                   IConsumer<Completed>,
                                   IConsumer<Failed>
    {
        private readonly ProcessItemManagerReceiver _handler;

        public ProcessItemManagerRouter(ProcessItemManagerReceiver handler) => _handler = handler;

        /// <summary>
        /// The receiver's task is returned rather than awaited, so a failure still reaches
        /// MassTransit through that task.
        /// </summary>
        public Task Consume(ConsumeContext<Created> context) => _handler.Receive(context.Message);

        public Task Consume(ConsumeContext<Started> context) => _handler.Receive(context.Message);

        public Task Consume(ConsumeContext<StageStarted> context) => _handler.Receive(context.Message);

        public Task Consume(ConsumeContext<StageCompleted> context) => _handler.Receive(context.Message);

        public Task Consume(ConsumeContext<StageFailed> context) => _handler.Receive(context.Message);

        public Task Consume(ConsumeContext<Completed> context) => _handler.Receive(context.Message);

        public Task Consume(ConsumeContext<Failed> context) => _handler.Receive(context.Message);
    }
}
