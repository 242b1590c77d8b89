/*
 * Describes a processing run for an item, with its stages and overall status. Unlike the
 * preprocessing models, the status enums here carry no converter attribute of their own.
 */
using System;
using PriraTor.WebApps.Indexing.Domain.Processor;

namespace WelroMex.API.Pages.Indexing.Models
{
    public class ItemProcessor
    {
        public Guid Id { get; set; }
        public DateTimeOffset? Started { get; set; }
        public DateTimeOffset? Finished { get; set; }
        public ItemProcessorStage[] Stages { get; set; }
        public ProcessorStatus Status { get; set; }
        public ItemSummary Item { get; set; }
    }

    public class ItemProcessorStage
    {
        public Guid Id { get; set; }
        public DateTimeOffset? Started { get; set; }
        public DateTimeOffset? Finished { get; set; }
        public Guid StageId { get; set; }
        /// <summary>
        /// A stage created without an explicit status reports Cancelled, not the enum's default
        /// value.
        /// </summary>
        public StageStatus Status { get; set; } = StageStatus.Cancelled;
    }
}
