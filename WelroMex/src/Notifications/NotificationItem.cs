/*
 * Holds, for one email address, a file count and three notification timestamps. Each parameterized
 * constructor fills only the fields for one kind of notification.
 */
using System;

namespace WelroMex.Notifications
{
    public class NotificationItem
    {
        public string Email { get; set; }
        public int FileCount { get; set; }
        public DateTime LastPendingNotification { get; set; }
        public DateTime LastReminderNotification { get; set; }
        public DateTime LastManagerReminderNotification { get; set; }

        /// <summary>
        /// XmlSerializer needs this parameterless constructor to rebuild items inside
        /// NotificationHistory.
        /// </summary>
        public NotificationItem()
        {

        }

        public NotificationItem(string email, int fileCount, DateTime lastPendingNotification)
        {
            Email = email;
            FileCount = fileCount;
            LastPendingNotification = lastPendingNotification;
        }

        /// <summary>
        /// FileCount stays 0 and the other two timestamps stay DateTime.MinValue.
        /// </summary>
        public NotificationItem(string email, DateTime lastReminderNotification)
        {
            Email = email;
            LastReminderNotification = lastReminderNotification;
        }
    }
}
