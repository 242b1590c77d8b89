namespace PriraTor.WebApps.Indexing.Domain.PreProcessor
{
    public enum PreProcessorStatus
    {
        Created,
        Queued,
        Running,
        Complete,
        Failed,
        Cancelled
    }

    /// <summary>
    /// State of one pre-processor stage, also the outcome an executor reports for it.
    /// </summary>
    public enum StageStatus
    {
        Pending,
        Queued,
        Running,
        Succeeded,
        Failed,
        Cancelled,
        Skipped
    }
}
