/*
 * A signature field, with a required flag and help text.
 */
namespace PriraTor.WebApps.Administration.Fields
{
    public class SignatureField : Field
    {
        public bool Required { get; set; }
        public string HelpText { get; set; }
    }
}
