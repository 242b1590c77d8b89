namespace PriraTor.WebApps.Indexing.ReadModel
{
    /// <summary>
    /// Where an item stands: made and pre-processing (Created), in its queue for work (Active),
    /// being processed, or finished one way or another.
    /// </summary>
    public enum ItemStatus
    {
        Created,
        Active,
        Completed,
        Deleted,
        FailedToIndex,
        Processing,
        Merged
    }

    public enum QueueStatus
    {
        Open,
        Suspended,
        Closed
    }

    public enum PreProcessorStatus
    {
        Created,
        Queued,
        Running,
        Complete,
        Failed,
        Cancelled
    }

    public enum PreProcessorStageStatus
    {
        Pending,
        Queued,
        Running,
        Completed,
        Failed,
        Cancelled,
        Skipped
    }

    public enum JobStatus
    {
        Running,
        Succeeded,
        Failed,
        Cancelled,
        Skipped
    }
}
