namespace PriraTor.WebApps.Payments
{
    /// <summary>
    /// Description of one capability of a provider, as listed to the administrator.
    /// </summary>
    public class ProviderCapability
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public bool CanCharge { get; set; }
    }
}
