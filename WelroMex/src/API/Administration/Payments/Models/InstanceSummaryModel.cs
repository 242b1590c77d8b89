namespace WelroMex.API.Administration.Payments.Models
{
    /// <summary>
    /// A provider instance as listed, without its settings.
    /// </summary>
    public class InstanceSummaryModel
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public string ProviderId { get; set; }

        public bool Enabled { get; set; }
    }
}
