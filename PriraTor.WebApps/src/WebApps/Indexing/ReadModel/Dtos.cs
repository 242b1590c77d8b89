using System;
using System.Collections.Generic;
using PriraTor.WebApps.Indexing.Domain.Processor;

namespace PriraTor.WebApps.Indexing.ReadModel
{
    public class QueueDto
    {
        public Guid Id { get; set; }
        public Guid TypeId { get; set; }
        public string Name { get; set; }
        public QueueStatus Status { get; set; }
        public DateTimeOffset Created { get; set; }
        public List<ItemDto> Items { get; set; } = new List<ItemDto>();
    }

    public class ItemDto
    {
        public Guid Id { get; set; }
        public ItemStatus Status { get; set; }
        public DateTimeOffset Added { get; set; }
        public string User { get; set; }
        public FileDto File { get; set; }
        public QueueDto Queue { get; set; }
        /// <summary>
        /// Null while nobody holds the item.
        /// </summary>
        public ClaimedDto Claimed { get; set; }
        public List<PreProcessorDto> PreProcessors { get; set; } = new List<PreProcessorDto>();
        public List<ProcessorDto> Processors { get; set; } = new List<ProcessorDto>();
    }

    /// <summary>
    /// The item's file as last read from file storage; name and size are filled in by the cached
    /// files updater.
    /// </summary>
    public class FileDto
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public long Size { get; set; }
        /// <summary>
        /// Set when the cached name and size must be read again from file storage.
        /// </summary>
        public bool Stale { get; set; } = true;

        public override string ToString() => Id.ToString();
    }

    public class ClaimedDto
    {
        public string UserId { get; set; }
        public DateTimeOffset Timestamp { get; set; }
    }

    public class PreProcessorDto
    {
        public Guid Id { get; set; }
        public ItemDto Item { get; set; }
        public PreProcessorStatus Status { get; set; }
        public DateTimeOffset? Started { get; set; }
        public DateTimeOffset? Finished { get; set; }
        public List<PreProcessorStageDto> Stages { get; set; } = new List<PreProcessorStageDto>();
        /// <summary>
        /// The job of another item's pre-processor that split this item off; null otherwise.
        /// </summary>
        public PreProcessorJobDto Parent { get; set; }
    }

    public class PreProcessorStageDto
    {
        public Guid Id { get; set; }
        public Guid StageId { get; set; }
        public int Order { get; set; }
        public PreProcessorStageStatus Status { get; set; }
        public DateTimeOffset? Started { get; set; }
        public DateTimeOffset? Finished { get; set; }
        public PreProcessorDto PreProcessor { get; set; }
        public List<PreProcessorJobDto> Jobs { get; set; } = new List<PreProcessorJobDto>();
    }

    /// <summary>
    /// One run of a pre-processor stage.
    /// </summary>
    public class PreProcessorJobDto
    {
        public Guid Id { get; set; }
        public JobStatus Status { get; set; }
        public DateTimeOffset? Started { get; set; }
        public DateTimeOffset? Finished { get; set; }
        public PreProcessorStageDto Stage { get; set; }
        /// <summary>
        /// Pre-processors of the items this job split off.
        /// </summary>
        public List<PreProcessorDto> Children { get; set; } = new List<PreProcessorDto>();
    }

    public class ProcessorDto
    {
        public Guid Id { get; set; }
        public ItemDto Item { get; set; }
        public string ActionId { get; set; }
        public string User { get; set; }
        public ProcessorStatus Status { get; set; }
        public DateTimeOffset? Started { get; set; }
        public DateTimeOffset? Finished { get; set; }
        public List<ProcessorStageDto> Stages { get; set; } = new List<ProcessorStageDto>();
    }

    public class ProcessorStageDto
    {
        public Guid Id { get; set; }
        public Guid StageId { get; set; }
        public int Order { get; set; }
        public StageStatus Status { get; set; }
        public DateTimeOffset? Started { get; set; }
        public DateTimeOffset? Finished { get; set; }
    }

    /// <summary>
    /// How far the read model has projected the event store: the last projected event.
    /// </summary>
    public class ProjectionPositionDto
    {
        public string Name { get; set; }
        public Guid? EventId { get; set; }
        public long Count { get; set; }
    }
}
