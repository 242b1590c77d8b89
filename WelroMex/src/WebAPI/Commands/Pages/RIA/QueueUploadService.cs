/*
 * Keeps a record of pending queue uploads in memory for the lifetime of this service instance.
 * CreateNew stores an entry that gets a fresh GUID string as its Id. Get finds an entry by that
 * Id, and Remove drops it. Entries are held in a HashSet whose private comparer compares only Ids.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WelroMex.WebAPI.Commands.Pages.RIA;

namespace WelroMex.WebAPI.Commands.Pages.RIA
{
    internal class QueueUploadService : IQueueUploadService
    {
        /// <summary>
        /// Because of the comparer, two entries with the same Id count as one element of the set.
        /// </summary>
        private readonly HashSet<IQueueUploadEntry> _entries = new HashSet<IQueueUploadEntry>(new QueueUploadEntryComparer());
        
        public QueueUploadService() { }

        /// <inheritdoc />
        public IQueueUploadEntry CreateNew(String filename, String pageId, String queueId)
        {
            var entry = new QueueUploadEntry(
                pageId, 
                queueId, 
                filename);
            _entries.Add(entry);
            return entry;
        }

        /// <inheritdoc />
        public IQueueUploadEntry Get(String id)
        {
            // Scans the set linearly and returns null when no entry has the given id.
            return _entries.FirstOrDefault(entry => entry.Id == id);
        }

        /// <inheritdoc />
        public bool Remove(IQueueUploadEntry entry)
        {
            // Removal matches by Id, so any entry object with the same Id removes the stored one.
            // It returns false when none is present.
            return _entries.Remove(entry);
        }

        private class QueueUploadEntryComparer : IEqualityComparer<IQueueUploadEntry>
        {
            /// <inheritdoc />
            public bool Equals(IQueueUploadEntry x, IQueueUploadEntry y)
            {
                return x?.Id == y?.Id;
            }

            /// <inheritdoc />
            public int GetHashCode(IQueueUploadEntry obj)
            {
                // Hashes only the Id, in line with Equals, so equal entries land in the same
                // bucket.
                return obj.Id.GetHashCode();
            }
        }

        private class QueueUploadEntry : IQueueUploadEntry
        {
            /// <inheritdoc />
            public string Id { get; } = Guid.NewGuid().ToString();

            /// <summary>
            /// The Id is not passed in: each new entry receives a new GUID string when it is
            /// constructed.
            /// </summary>
            public QueueUploadEntry(String pageId, String queueId, String name)
            {
                PageId = pageId;
                QueueId = queueId;
                Name = name;
            }

            /// <inheritdoc />
            public string PageId { get; }

            /// <inheritdoc />
            public string QueueId { get; }

            /// <inheritdoc />
            public string Name { get; }
        }
    }
}
