/*
 * Payment transaction states, numbered from zero in declared order, so Pending is 0.
 */
using PriraTor.WebApps.Payments;

namespace WelroMex.API.Administration.Payments.Models
{
    public enum TransactionStatus
    {
        Pending,
        Accepted,
        Rejected
    }
}
