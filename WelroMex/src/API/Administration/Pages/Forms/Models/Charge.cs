/*
 * Payment charge: the amount and currency as strings, plus a credit flag.
 */
namespace WelroMex.API.Administration.Pages.Forms.Models
{
    public class Charge
    {
        public string Amount { get; set; }
        public string Currency { get; set; }
        public bool Credit { get; set; }
    }
}
