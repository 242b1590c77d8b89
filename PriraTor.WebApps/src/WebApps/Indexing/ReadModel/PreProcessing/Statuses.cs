namespace PriraTor.WebApps.Indexing.ReadModel.PreProcessing
{
    /// <summary>
    /// A pre-processor's status as the pages show it; the same names as the read model's
    /// <see cref="PreProcessorStatus"/>.
    /// </summary>
    public enum Status
    {
        Created,
        Queued,
        Running,
        Complete,
        Failed,
        Cancelled
    }

    /// <summary>
    /// A pre-processor stage's status as the pages show it; the same names as the read model's
    /// <see cref="PreProcessorStageStatus"/>.
    /// </summary>
    public enum StageStatus
    {
        Pending,
        Queued,
        Running,
        Completed,
        Failed,
        Cancelled,
        Skipped
    }
}
