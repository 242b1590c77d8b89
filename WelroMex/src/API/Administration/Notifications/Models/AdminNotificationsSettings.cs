/*
 * A flat view of notification settings, bound from and returned by the administration API. It
 * holds SMTP connection details, reminder and interval values kept as strings, and a test address.
 */
using PriraTor.WebApps.Administration.Infrastructure.Models;

namespace WelroMex.API.Administration.Notifications.Models
{
    public class AdminNotificationsSettings
    {
        public string SmtpHostName { get; set; }
        public int SmtpPort { get; set; }
        public SmtpSecurity SmtpSecurity { get; set; }
        public string SmtpUsername { get; set; }
        public string SmtpPassword { get; set; }
        public string SmtpFromAdddress { get; set; }


        public string EmailUrl { get; set; }
        public string CheckPendingInterval { get; set; }
        public string CheckRejectedInterval { get; set; }
        public string TemplateDirectory { get; set; }


        /// <summary>
        /// Starts as an empty array, so it is not null unless null is assigned.
        /// </summary>
        public string[] ReminderDays { get; set; } = { };
        public string ReminderTime { get; set; }
        public string TestEmailAddress { get; set; }
    }
}
