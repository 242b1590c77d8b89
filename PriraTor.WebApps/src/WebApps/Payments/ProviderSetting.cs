namespace PriraTor.WebApps.Payments
{
    /// <summary>
    /// One setting a provider asks for, either on an instance (connection settings) or on a form
    /// page using one of its capabilities. The kinds are in PriraTor.WebApps.Payments.Settings.
    /// </summary>
    public abstract class ProviderSetting
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public bool Required { get; set; }
    }
}
