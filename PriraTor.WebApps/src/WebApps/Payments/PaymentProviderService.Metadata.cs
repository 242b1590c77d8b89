/*
 * Implements the charge hook by copying the request's Data onto the charge context, so the
 * capability receives it.
 */
using PriraTor.WebApps.Payments.Charge;

namespace PriraTor.WebApps.Payments
{
    public partial class PaymentProviderService
    {
        partial void handOnData(ChargeRequest request, ChargeContext context)
        {
            context.Data = request.Data;
        }
    }
}
