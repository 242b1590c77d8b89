/*
 * One setting of a connector instance, given as an id and a value.
 */
namespace WelroMex.API.Administration.IntegrationSettings.Models
{
    public class InstanceSetting
    {
        public string Id { get; set; }
        public string Value { get; set; }
    }
}
