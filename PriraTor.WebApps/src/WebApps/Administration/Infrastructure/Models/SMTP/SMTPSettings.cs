/*
 * Holds the built-in SMTP server's settings; a new instance is disabled, uses port 25, needs no
 * authentication and has an empty AllowedNetworks array.
 */
namespace PriraTor.WebApps.Administration.Infrastructure.Models.SMTP
{
    /// <summary>
    /// The built-in SMTP server's configuration.
    /// </summary>
    public class SMTPSettings
    {
        public bool Enabled { get; set; }
        public int Port { get; set; } = 25;
        public bool RequireAuthentication { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string[] AllowedNetworks { get; set; } = new string[0];
    }
}
