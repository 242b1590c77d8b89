/*
 * In-memory bus for tests. Publish queues messages, Commit passes each queued message in order to
 * the configured action and awaits it, and Rollback discards the queue.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PriraTor.WebApps.Common.Infrastructure.Bus;

namespace PriraTor.Libraries.Testing.Shared.Bus
{
    public class FakeBus : IBus, IUnitOfWork
    {
        private readonly Func<object, Task> _action;
        private readonly List<object> _events = new List<object>();

        public FakeBus(Func<object, Task> action)
        {
            _action = action;
        }

        public FakeBus(params Func<object, Task>[] actions)
        {
            // Fans one message out to all actions at once and completes when all have finished;
            // with no actions it completes immediately.
            _action = o => Task.WhenAll(actions.Select(a => a(o)));
        }

        public async Task Commit(CancellationToken ct, Guid? correlationId = null)
        {
            // Snapshot then clear, so messages published by an action during Commit wait for the
            // next Commit; if an action throws, the remaining snapshot messages are lost.
            var events = _events.ToArray();
            _events.Clear();
            foreach (var @event in events)
            {
                await _action(@event);
            }
        }

        public void Rollback()
        {
            _events.Clear();
        }

        public void Publish(object message)
        {
            _events.Add(message);
        }

        public void Publish(IEnumerable<object> messages)
        {
            _events.AddRange(messages);
        }
    }
}
