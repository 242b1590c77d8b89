/*
 * Browse settings for an integration: an enabled flag, the chosen action, a default container and
 * setting values. Display starts as a new BrowseDisplay instead of null.
 */
using WelroMex.API.Administration.Shared.Fields.Models;

namespace WelroMex.API.Administration.Integrations.Models
{
    public class IntegrationBrowseConfiguration
    {
        public bool Enabled { get; set; }

        public string ActionId { get; set; }

        public string DefaultContainer { get; set; }

        public SettingValue[] Settings { get; set; }

        public BrowseDisplay Display { get; set; } = new BrowseDisplay();
    }
}
