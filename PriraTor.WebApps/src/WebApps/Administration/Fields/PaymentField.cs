namespace PriraTor.WebApps.Administration.Fields
{
    /// <summary>
    /// Takes a payment when the form is submitted.
    /// </summary>
    public class PaymentField : Field
    {
    }
}
