namespace WelroMex.API.Administration.Payments.Models
{
    /// <summary>
    /// A provider instance with its settings; secret values are left out.
    /// </summary>
    public class InstanceConfigurationModel
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public string ProviderId { get; set; }

        public SettingValue[] Settings { get; set; }
    }
}
