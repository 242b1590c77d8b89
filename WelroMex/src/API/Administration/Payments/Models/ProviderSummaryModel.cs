namespace WelroMex.API.Administration.Payments.Models
{
    /// <summary>
    /// A provider type that instances can be created from.
    /// </summary>
    public class ProviderSummaryModel
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public string Website { get; set; }
    }
}
