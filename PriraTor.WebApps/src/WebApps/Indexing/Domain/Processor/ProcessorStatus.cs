namespace PriraTor.WebApps.Indexing.Domain.Processor
{
    public enum ProcessorStatus
    {
        Queued,
        Processing,
        Paused,
        Completed,
        Failed,
        Unknown
    }

    /// <summary>
    /// State of one processor stage, also the outcome an executor reports for it.
    /// </summary>
    public enum StageStatus
    {
        Pending,
        Queued,
        Running,
        Succeeded,
        Failed,
        Cancelled
    }
}
