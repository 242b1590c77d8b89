/*
 * Stores per-recipient notification records and a last-check time in a Notifications.xml file
 * through XmlSerializer. SaveHistroy writes the current object. LoadHistory reads the file into a
 * new instance, or returns an empty list when the file is absent or can't be parsed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace WelroMex.Notifications
{
    public class NotificationHistory
    {

        public List<NotificationItem> Notifications { get; set; }
        public DateTime LastCheck { get; set; }


        public void SaveHistroy(string baseFilePath)
        {
            var serializer = new XmlSerializer(typeof(NotificationHistory));

            // Path.Combine with a single argument just returns the concatenation, so baseFilePath
            // needs a trailing separator: "data\" gives "data\Notifications.xml", while "data"
            // gives "dataNotifications.xml".
            TextWriter writer = new StreamWriter(Path.Combine(baseFilePath + "Notifications.xml"));
            serializer.Serialize(writer, this);
            writer.Close();
        }

        /// <summary>
        /// Leaves this instance untouched; callers must use the returned object.
        /// </summary>
        public NotificationHistory LoadHistory(string baseFilePath)
        {
            var result = new NotificationHistory();
            result.Notifications = new List<NotificationItem>();

            var filePath = Path.Combine(baseFilePath + "Notifications.xml");
            if (File.Exists(filePath))
            {
                var serializer = new XmlSerializer(typeof(NotificationHistory));
                var fs = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read);
                try
                {
                    // Any deserialization error is swallowed, and result keeps the empty default
                    // built above.
                    result = (NotificationHistory)serializer.Deserialize(fs);
                }
                catch (Exception)
                {
                }
                fs.Close();
            }

            return result;
        }
    }
}
