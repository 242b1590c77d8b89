/*
 * Carries a prebuilt metadata item for a payment field, which the converter emits unchanged
 * instead of building one.
 */
using System.Web;
using PriraTor.WebApps.Administration.Fields;
using PriraTor.WebApps.Metadata;

namespace WelroMex.Shared.Fields.Results
{
	internal class PaymentFieldResult : BaseFieldResult<PaymentField>
	{
		public PaymentFieldResult(PaymentField field) : base(field)
		{
		}

		public IMetaDataItem Data { get; internal set; }
	}
}
