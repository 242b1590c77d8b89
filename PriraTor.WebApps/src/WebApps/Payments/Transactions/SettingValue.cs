namespace PriraTor.WebApps.Payments.Transactions
{
    /// <summary>
    /// The values of one setting as used for a charge.
    /// </summary>
    public class SettingValue
    {
        public string Id { get; set; }

        public string[] Values { get; set; }
    }
}
