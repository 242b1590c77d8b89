/*
 * Buffers messages published during a unit of work and sends them to MassTransit only on Commit.
 * Publish adds messages to a pending queue, and Rollback empties it, both under a one-slot
 * semaphore. Commit drains the queue under the semaphore, keeping only IDomainEvent messages. It
 * then releases the semaphore and publishes the kept events in their original order, each tagged
 * with the given correlation id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PriraTor.WebApps.Common.Domain;
using PriraTor.WebApps.Common.Infrastructure.Bus;
using MassTransit;
using Serilog;

namespace WelroMex.Infrastructure.Bus
{
    internal class TransitBus : PriraTor.WebApps.Common.Infrastructure.Bus.IBus, IUnitOfWork
    {
        private readonly ILogger _logger = Log.ForContext<TransitBus>();
        private readonly Queue<object> _pending;
        private readonly IBusControl _bus;
        /// <summary>
        /// A SemaphoreSlim with a count of 1 acts as a lock that Commit can wait on asynchronously.
        /// </summary>
        private readonly SemaphoreSlim _mutex = new(1);

        public TransitBus(IBusControl bus)
        {
            _bus = bus;
            _pending = new Queue<object>();
        }

        public async Task Commit(CancellationToken ct, Guid? correlationId)
        {
            var events = new Queue<IDomainEvent>();
            // If the token is already canceled, this wait throws before anything is dequeued.
            await _mutex.WaitAsync(ct);
            while (_pending.Any())
            {
                // Breaking out leaves the messages not yet dequeued in the pending queue, where a
                // later Commit or Rollback will handle them.
                if (ct.IsCancellationRequested)
                {
                    _logger.Warning("Propagation of events to bus has been canceled");
                    break;
                }

                // Messages that are not domain events are dequeued and dropped, with only a debug
                // log entry.
                if (_pending.Dequeue() is IDomainEvent message)
                    try
                    {
                        events.Enqueue(message);
                    }
                    catch (Exception ex)
                    {
                        _logger.Error(ex, "Error in processing event in the bus");
                        _logger.Warning($"Continuing with other events optimistically...");
                    }
                else
                    _logger.Debug("Event added to bus is not a valid domain event. Skipping propogation in current context");
            }

            // The semaphore is released before publishing, so other callers can buffer or roll
            // back while the drained events are being sent.
            _mutex.Release();

            while (events.Any()) await _bus.Publish((object) events.Dequeue(), context => { context.CorrelationId = correlationId; }, ct);
        }

        public void Rollback()
        {
            _mutex.Wait();
            _pending.Clear();
            _mutex.Release();
        }

        public void Publish(object message)
        {
            _mutex.Wait();
            _pending.Enqueue(message);
            _mutex.Release();
        }

        public void Publish(IEnumerable<object> messages)
        {
            _mutex.Wait();
            foreach (var message in messages) _pending.Enqueue(message);

            _mutex.Release();
        }
    }
}
