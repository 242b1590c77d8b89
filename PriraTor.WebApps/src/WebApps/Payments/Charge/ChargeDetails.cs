namespace PriraTor.WebApps.Payments.Charge
{
    /// <summary>
    /// What is charged: the amount in the currency, taken from the payer (Debit) or paid back
    /// (Credit).
    /// </summary>
    public class ChargeDetails
    {
        public decimal Amount { get; set; }

        public string Currency { get; set; }

        public ChargeType Type { get; set; }
    }
}
