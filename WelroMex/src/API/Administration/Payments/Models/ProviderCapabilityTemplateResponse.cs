/*
 * Gives the setting templates a client fills in for the provider named by ProviderId.
 */
using PriraTor.WebApps.Payments;

namespace WelroMex.API.Administration.Payments.Models
{
    public class ProviderCapabilityTemplateResponse
    {
        public string ProviderId { get; set; }

        public SettingTemplate[] Settings { get; set; }
    }
}
