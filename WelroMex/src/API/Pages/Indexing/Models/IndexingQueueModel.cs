/*
 * Describes one indexing queue: its id, type, name, status and item count, plus oldest and newest
 * times, both of which may be null.
 */
using System;

namespace WelroMex.API.Pages.Indexing.Models
{
    public class IndexingQueueModel
    {
        public Guid Id { get; set; }

        public QueueTypeModel Type { get; set; }

        public int Count { get; set; }

        public string Name { get; set; }

        public QueueStatus Status { get; set; }

        public DateTimeOffset? Oldest { get; set; }

        public DateTimeOffset? Newest { get; set; }
    }
}
