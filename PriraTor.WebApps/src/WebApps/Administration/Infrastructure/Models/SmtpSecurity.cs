/*
 * Lists SMTP connection security modes, each with a Display attribute name.
 */
using System.ComponentModel.DataAnnotations;

namespace PriraTor.WebApps.Administration.Infrastructure.Models
{
    public enum SmtpSecurity
    {
        [Display(Name = "None")] None,
        [Display(Name = "Explicit SSL/TLS")] Explicit
    }
}
