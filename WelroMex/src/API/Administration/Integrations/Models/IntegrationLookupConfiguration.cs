/*
 * Lookup settings: which instance and action to use, plus their setting values.
 */
namespace WelroMex.API.Administration.Integrations.Models
{
    public class IntegrationLookupConfiguration
    {
        public string InstanceId { get; set; }
        
        public string ActionId { get; set; }
        
        public SettingValue[] Settings { get; set; }
    }
}
