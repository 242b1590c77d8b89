/*
 * Describes one configurable setting: its identifier, display name, description, the kind of
 * setting through Type, and whether a value is required.
 */
namespace WelroMex.API.Administration.Payments.Models
{
    public class SettingTemplate
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public SettingType Type { get; set; }

        public bool Required { get; set; }
    }
}
