/*
 * A queue of one queue type, kept as an event-sourced aggregate with two flags, Suspended and
 * Closed. Suspend and Resume toggle the first; Close sets the second for good. Each command throws
 * on a state it does not accept before recording its event.
 */
using System;
using PriraTor.WebApps.Common.Domain;
using PriraTor.WebApps.Indexing.Domain.Queue.Events;

namespace PriraTor.WebApps.Indexing.Domain.Queue
{
    /// <summary>
    /// A queue of items of one queue type: open, suspended (no new work) or closed.
    /// </summary>
    public class Queue : AggregateRoot
    {
        private Queue()
        {
        }

        public Guid QueueType { get; private set; }

        public string Name { get; private set; }

        public bool Suspended { get; private set; }

        public bool Closed { get; private set; }

        public static Queue Open(Guid queueType, string name)
        {
            var queue = new Queue { Id = Guid.NewGuid() };
            queue.ApplyChange(new Opened { QueueType = queueType, Name = name });
            return queue;
        }

        public void Suspend()
        {
            // Both flags are checked, so a closed queue cannot be suspended and a suspended one
            // cannot be suspended twice.
            if (Closed || Suspended)
                throw new InvalidOperationException("Only an open queue can be suspended");
            ApplyChange(new Suspended());
        }

        public void Resume()
        {
            if (Closed || !Suspended)
                throw new InvalidOperationException("Only a suspended queue can be resumed");
            ApplyChange(new Resumed());
        }

        public void Close()
        {
            // A suspended queue can be closed; its Suspended flag then stays true.
            if (Closed)
                throw new InvalidOperationException("Queue is already closed");
            ApplyChange(new Closed());
        }

        private void Apply(Opened e)
        {
            // An empty AggregateId keeps the id assigned in Open.
            Id = e.AggregateId == Guid.Empty ? Id : e.AggregateId;
            QueueType = e.QueueType;
            Name = e.Name;
        }

        private void Apply(Suspended e) => Suspended = true;

        private void Apply(Resumed e) => Suspended = false;

        private void Apply(Closed e) => Closed = true;
    }
}
