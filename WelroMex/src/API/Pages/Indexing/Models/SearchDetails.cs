/*
 * Defines the two concrete search subjects: pages, with their queues and parameters, and queues,
 * with a queue type. Also defines the nested result tree of pages, then queues, then items.
 */
using System;
using Newtonsoft.Json;

namespace WelroMex.API.Pages.Indexing.Models
{
    public class PageSubject : SearchSubject
    {
        /// <summary>
        /// Type is a get-only property set by its initializer, so each subclass reports a fixed tag
        /// that callers cannot change.
        /// </summary>
        public override string Type { get; } = "page";

        public QueueSubject[] Queues { get; set; }

        public SearchParameter[] Parameters { get; set; }
    }

    public class QueueSubject : SearchSubject
    {
        public override string Type { get; } = "queue";

        public string QueueType { get; set; }
    }

    public class SearchResults
    {
        public PageResult[] Pages { get; set; }
    }

    public class PageResult
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public QueueResult[] Queues { get; set; }
    }

    public class QueueResult
    {
        public string Id { get; set; }
        public string Type { get; set; }
        public string Name { get; set; }
        public ItemDetail[] Items { get; set; }
    }
}
