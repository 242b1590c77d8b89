/*
 * Search settings: an enabled flag, the chosen action and setting values. Display starts as a new
 * SearchDisplay rather than null.
 */
using WelroMex.API.Administration.Shared.Fields.Models;

namespace WelroMex.API.Administration.Integrations.Models
{
    public class IntegrationSearchConfiguration
    {
        public bool Enabled { get; set; }

        public string ActionId { get; set; }

        public SettingValue[] Settings { get; set; }
        
        public SearchDisplay Display { get; set; } = new SearchDisplay();
    }
}
