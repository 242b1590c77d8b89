using PriraTor.WebApps.Metadata;

namespace PriraTor.WebApps.Payments.Charge
{
    public partial class ChargeResponse
    {
        /// <summary>
        /// What else the provider sent back with its answer; may be null.
        /// </summary>
        public IMetadataCollection Data { get; set; }
    }
}
