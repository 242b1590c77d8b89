/*
 * Plain id and value pair for one setting.
 */
namespace WelroMex.API.Administration.Integrations.Models
{
    public class SettingValue
    {
        public string Id { get; set; }
        
        public string Value { get; set; }
    }
}
