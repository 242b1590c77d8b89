/*
 * Shapes an item's preprocessing state as a tree. A run holds its stages, and each stage holds its
 * jobs and the child items it produced. The run also points back to its parent item. Started and
 * Finished are nullable on every level, so either may be absent.
 */
using System;
using PriraTor.WebApps.Indexing.ReadModel;
using PriraTor.WebApps.Indexing.ReadModel.PreProcessing;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace WelroMex.API.Pages.Indexing.Models
{
    public class ItemPreProcessor
    {
        public Guid Id { get; set; }
        public DateTimeOffset? Started { get; set; }
        public DateTimeOffset? Finished { get; set; }
        /// <summary>
        /// Each status enum here is written as a camel-cased string rather than a number, because
        /// StringEnumConverter is given true for camel-case text.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter), true)] public Status Status { get; set; }

        public ItemPreProcessorStage[] Stages { get; set; }

        public ItemDetail Parent { get; set; }
    }

    public class ItemPreProcessorJob
    {
        public Guid Id { get; set; }
        [JsonConverter(typeof(StringEnumConverter), true)]
        public JobStatus Status { get; set; }
        public DateTimeOffset? Started { get; set; }
        public DateTimeOffset? Finished { get; set; }
    }

    public class ItemPreProcessorStage
    {
        public Guid Id { get; set; }
        public DateTimeOffset? Started { get; set; }
        public DateTimeOffset? Finished { get; set; }
        public Guid StageId { get; set; }
        [JsonConverter(typeof(StringEnumConverter), true)]
        public StageStatus Status { get; set; }
        public ItemPreProcessorJob[] Jobs { get; set; }

        public ItemDetail[] Children { get; set; }
    }
}
