using PriraTor.WebApps.Administration.Infrastructure.Models;
using NodaTime;

namespace WelroMex.New_Core.Types.Configuration
{
    public class NotificationSettings
    {
        public NotificationSettings()
        {
            // Starts as an empty array, so ReminderDays is not null unless assigned null.
            ReminderDays = new string[0];
        }
        public string SmtpHostName { get; set; }
        /// <summary>
        /// The port and both check intervals are held as strings; whoever reads them has to parse
        /// them.
        /// </summary>
        public string SmtpPort { get; set; }
        public string SmtpUsername { get; set; }
        public string SmtpPassword { get; set; }
        public string SmtpFromAdddress { get; set; }

        public SmtpSecurity SmtpSecurity { get; set; }

        public string CheckPendingInterval { get; set; }
        public string CheckRejectedInterval { get; set; }
        public string EmailUrl { get; set; }
        public string TemplateDirectory { get; set; }
        public string[] ReminderDays { get; set; }
        /// <summary>
        /// A NodaTime time of day with no date or zone; it defaults to midnight.
        /// </summary>
        public LocalTime ReminderTime { get; set; }
    }
}
