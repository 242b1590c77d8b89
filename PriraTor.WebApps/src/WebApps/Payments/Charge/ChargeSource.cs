namespace PriraTor.WebApps.Payments.Charge
{
    /// <summary>
    /// Where a charge comes from.
    /// </summary>
    public class ChargeSource
    {
        public string PageId { get; set; }
    }
}
