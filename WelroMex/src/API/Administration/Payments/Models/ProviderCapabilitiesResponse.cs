/*
 * Pairs a payment provider's summary with the list of capabilities it reports.
 */
using PriraTor.WebApps.Payments;

namespace WelroMex.API.Administration.Payments.Models
{
    public class ProviderCapabilitiesResponse
    {
        public ProviderSummaryModel Provider { get; set; }

        public ProviderCapability[] Capabilities { get; set; }
    }
}
