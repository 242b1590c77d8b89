/*
 * Mail notification settings: the SMTP connection and sender, intervals for checking pending and
 * rejected items, the e-mail link and template folder, and reminder days with a time.
 */
using NodaTime;

namespace PriraTor.WebApps.Administration.Infrastructure.Models
{
    public class NotificationSettings
    {
        public string SmtpHostName { get; set; }
        public string SmtpPort { get; set; }
        public string SmtpUsername { get; set; }

        /// <summary>
        /// Stored encrypted.
        /// </summary>
        public string SmtpPassword { get; set; }
        public string SmtpFromAdddress { get; set; }
        public SmtpSecurity SmtpSecurity { get; set; }
        public string CheckPendingInterval { get; set; }
        public string CheckRejectedInterval { get; set; }
        public string EmailUrl { get; set; }
        public string TemplateDirectory { get; set; }
        public string[] RemindDays { get; set; } = new string[0];
        /// <summary>
        /// A NodaTime LocalTime, which is a time of day with no date or time zone.
        /// </summary>
        public LocalTime RemindTime { get; set; }
    }
}
