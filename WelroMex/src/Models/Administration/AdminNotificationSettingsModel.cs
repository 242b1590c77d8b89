/*
 * Editor model for notification settings. The first constructor copies every field of a
 * NotificationSettings, including SMTP host, credentials, security mode, URL, intervals, template
 * directory and the route notification switch. The empty constructor leaves all properties at
 * their defaults.
 */
using WelroMex.Models.Settings;
using WelroMex.New_Core.Types.Configuration;

namespace WelroMex.Models.Administration
{
    public class AdminNotificationSettingsModel
    {
        public AdminNotificationSettingsModel(NotificationSettings settings)
        {
            SmtpHostName = settings.SmtpHostName;
            SmtpPort = settings.SmtpPort;
            SmtpUsername = settings.SmtpUsername;
            SmtpPassword = settings.SmtpPassword;
            SmtpFromAdddress = settings.SmtpFromAdddress;
            SmtpSecurity = settings.SmtpSecurity;
            EmailUrl = settings.EmailUrl;
            CheckPendingInterval = settings.CheckPendingInterval;
            CheckRejectedInterval = settings.CheckRejectedInterval;
            TemplateDirectory = settings.TemplateDirectory;
            DisableRouteNotifications = settings.DisableRouteNotifications;
        }

        public AdminNotificationSettingsModel()
        {
        }

        public string SmtpHostName { get; set; }

        /// <summary>
        /// The port and both check intervals are kept as strings, just as they are assigned from
        /// NotificationSettings, so no parsing or range check happens here.
        /// </summary>
        public string SmtpPort { get; set; }

        public string SmtpUsername { get; set; }

        /// <summary>
        /// The password is copied as is from the settings object.
        /// </summary>
        public string SmtpPassword { get; set; }

        public string SmtpFromAdddress { get; set; }

        public SmtpSecurity SmtpSecurity { get; set; }

        public string EmailUrl { get; set; }

        public string CheckPendingInterval { get; set; }

        public string CheckRejectedInterval { get; set; }

        public string TemplateDirectory { get; set; }

        public bool DisableRouteNotifications { get; set; }
    }
}
