namespace WelroMex.API.Pages.Indexing.Models
{
    /// <summary>
    /// An item's status as the indexing API reports it; the same names as the read model's.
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
}
