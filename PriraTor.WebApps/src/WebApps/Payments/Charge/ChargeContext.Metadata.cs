using PriraTor.WebApps.Metadata;

namespace PriraTor.WebApps.Payments.Charge
{
    public partial class ChargeContext
    {
        /// <summary>
        /// What the form's payment field sent.
        /// </summary>
        public IMetadataCollection Data { get; set; }
    }
}
