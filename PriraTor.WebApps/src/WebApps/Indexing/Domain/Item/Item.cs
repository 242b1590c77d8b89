/*
 * Keeps an indexing item's state as an event-sourced aggregate. Each public method raises one
 * event through ApplyChange, some only after a guard, and the private Apply methods are the only
 * places that set state. IsEnqueued and IsFinished track where the item is in its life: enqueuing
 * sets the first and clears the second, starting processing clears IsEnqueued, and completing,
 * deleting or merging away sets IsFinished and drops any claim.
 */
using System;
using PriraTor.WebApps.Common.Domain;
using PriraTor.WebApps.Indexing.Domain.Item.Events;

namespace PriraTor.WebApps.Indexing.Domain.Item
{
    /// <summary>
    /// A file being indexed in a queue: created, pre-processed (indexed), enqueued for work,
    /// claimed by a user and finally completed, deleted or merged into another item.
    /// </summary>
    public class Item : AggregateRoot
    {
        /// <summary>
        /// Instances are built through Create, which assigns a new id before the Created event is
        /// applied.
        /// </summary>
        private Item()
        {
        }

        public Guid QueueId { get; private set; }

        public Guid FileId { get; private set; }

        public string User { get; private set; }

        public bool IsIndexed { get; private set; }

        public bool IsEnqueued { get; private set; }

        public bool IsFinished { get; private set; }

        public string ClaimedBy { get; private set; }

        public DateTimeOffset? ClaimedAt { get; private set; }

        public static Item Create(Guid queueId, Guid fileId, string user)
        {
            var item = new Item { Id = Guid.NewGuid() };
            item.ApplyChange(new Created { QueueId = queueId, FileId = fileId, User = user });
            return item;
        }

        public void Index()
        {
            // Indexing happens once; later calls raise no event.
            if (IsIndexed)
                return;
            ApplyChange(new Indexed());
        }

        public void Enqueue()
        {
            // No guard here: enqueuing an already enqueued item raises another event, and
            // enqueuing a finished item reopens it by clearing IsFinished.
            ApplyChange(new Enqueued { QueueId = QueueId });
        }

        /// <summary>
        /// False when another user holds the claim.
        /// </summary>
        public bool Claim(string user)
        {
            // The same user may claim again, which raises a new Claimed event and refreshes
            // ClaimedAt from that event's timestamp.
            if (ClaimedBy != null && ClaimedBy != user)
                return false;
            ApplyChange(new Claimed { User = user });
            return true;
        }

        public void ReleaseClaim()
        {
            // Releasing an unclaimed item raises nothing.
            if (ClaimedBy == null)
                return;
            ApplyChange(new ClaimReleased { User = ClaimedBy });
        }

        public void MoveTo(Guid queueId, string user)
        {
            // Moving to the item's current queue raises no event.
            if (queueId == QueueId)
                return;
            ApplyChange(new Moved { SourceQueueId = QueueId, TargetQueueId = queueId, User = user });
        }

        public void StartProcessing(Guid processorId) => ApplyChange(new ProcessingStarted { ProcessorId = processorId });

        public void Complete(Guid? processorId) => ApplyChange(new Completed { ProcessorId = processorId });

        public void Delete(Guid? processorId) => ApplyChange(new Deleted { ProcessorId = processorId });

        public void Merge(Guid[] sources) => ApplyChange(new ItemsMerged { Sources = sources });

        public void MergeInto(Guid targetId) => ApplyChange(new MergedInto { TargetId = targetId });

        public void SplitInto(Guid[] items, string user) => ApplyChange(new Split { Items = items, User = user });

        private void Apply(Created e)
        {
            Id = e.AggregateId == Guid.Empty ? Id : e.AggregateId;
            QueueId = e.QueueId;
            FileId = e.FileId;
            User = e.User;
        }

        private void Apply(Indexed e) => IsIndexed = true;

        private void Apply(Enqueued e)
        {
            IsEnqueued = true;
            IsFinished = false;
        }

        private void Apply(Claimed e)
        {
            ClaimedBy = e.User;
            ClaimedAt = e.Timestamp;
        }

        private void Apply(ClaimReleased e)
        {
            ClaimedBy = null;
            ClaimedAt = null;
        }

        private void Apply(Moved e)
        {
            // A move drops the claim but leaves IsEnqueued as it was; the routing handler enqueues
            // the item after moving it.
            QueueId = e.TargetQueueId;
            ClaimedBy = null;
            ClaimedAt = null;
        }

        /// <summary>
        /// ProcessorCommandHandlers relies on this reset: after processing, IsEnqueued is true only
        /// if something enqueued the item again.
        /// </summary>
        private void Apply(ProcessingStarted e) => IsEnqueued = false;

        private void Apply(Completed e) => finish();

        private void Apply(Deleted e) => finish();

        private void Apply(MergedInto e) => finish();

        private void finish()
        {
            IsEnqueued = false;
            IsFinished = true;
            ClaimedBy = null;
            ClaimedAt = null;
        }
    }
}
