namespace PriraTor.WebApps.Administration.Payments
{
    /// <summary>
    /// A setting value stored on a provider instance or on a form page's payment settings.
    /// Secret marks values that are never sent back to a client.
    /// </summary>
    public class ProviderSetting
    {
        public string Id { get; set; }

        public bool Secret { get; set; }

        public string[] Values { get; set; }
    }
}
