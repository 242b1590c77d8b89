/*
 * SMTP security modes, with Display names for the UI: None and explicit SSL/TLS.
 */
namespace WelroMex.Models.Settings
{
    using System.ComponentModel.DataAnnotations;

    public enum SmtpSecurity
    {
        [Display(Name = "None")] None,
        [Display(Name = "Explicit SSL/TLS")] Explicit
    }
}
