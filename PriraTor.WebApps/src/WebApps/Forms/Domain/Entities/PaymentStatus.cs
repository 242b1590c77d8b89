namespace PriraTor.WebApps.Forms.Domain.Entities
{
    /// <summary>
    /// Where the payment of a submission stands: created, sent to the provider, then paid or failed.
    /// </summary>
    public enum PaymentStatus
    {
        Created,
        Started,
        Successful,
        Failed
    }
}
