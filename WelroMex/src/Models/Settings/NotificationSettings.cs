/*
 * SMTP connection and sender settings, the pending and rejected check intervals, email link and
 * template locations, and a switch that turns off route notifications. Port and intervals are kept
 * as strings.
 */
using System.Security.Cryptography.X509Certificates;
using WelroMex.Models.Administration;

namespace WelroMex.Models.Settings
{
    public class NotificationSettings
    {
        public string SmtpHostName { get; set; }
        public string SmtpPort { get; set; }
        public string SmtpUsername { get; set; }
        public string SmtpPassword { get; set; }
        public string SmtpFromAdddress { get; set; }
        public SmtpSecurity SmtpSecurity { get; set; }
        public string CheckPendingInterval { get; set; }
        public string CheckRejectedInterval { get; set; }
        public string EmailUrl { get; set; }
        public string TemplateDirectory { get; set; }
        public bool DisableRouteNotifications { get; set; }
    }
}
