using PriraTor.WebApps.Metadata;

namespace PriraTor.WebApps.Payments.Charge
{
    public partial class ChargeRequest
    {
        /// <summary>
        /// What the form's payment field sent, such as the provider's token for the card.
        /// </summary>
        public IMetadataCollection Data { get; set; }
    }
}
