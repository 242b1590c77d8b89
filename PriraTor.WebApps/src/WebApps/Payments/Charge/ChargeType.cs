/*
 * Names the direction of a charge: debit or credit.
 */
namespace PriraTor.WebApps.Payments.Charge
{
    public enum ChargeType
    {
        Debit,
        Credit
    }
}
