/*
 * Payment field with no settings beyond the shared Field members.
 */
namespace WelroMex.API.Administration.Shared.Fields.Models
{
    public class PaymentField : Field
    {
        public const string TypeId = "payment";

        public override string Type => TypeId;
    }
}
