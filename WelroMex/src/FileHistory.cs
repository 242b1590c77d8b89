/*
 * Turns one XML history event into a flat display model. FromEventXml reads the event's attributes
 * and optional child elements, and it also precomputes human-readable text for the time and the
 * action using Humanizer. The dateTime, user and action attributes are read through .Value, so the
 * element must carry all three. Each child element is optional, and a missing one leaves its
 * property null.
 */
using System;
using System.Xml.Linq;
using Humanizer;

namespace WelroMex
{
    public class FileHistory
    {
        public static FileHistory FromEventXml(XElement element)
        {
            DateTime dateTime;
            var model = new FileHistory
            {
                DateTime = DateTime.TryParse(element.Attribute("dateTime").Value, out dateTime) ? dateTime : DateTime.MinValue
            };
            // The relative text is computed once, against the local clock at parse time (utcDate
            // false), so it does not change as the record ages.
            model.FriendlyDateTime = model.DateTime.Humanize(false, DateTime.Now);
            model.User = element.Attribute("user").Value;
            // Humanizer splits the raw action into words and sentence-cases it, so "RoutedToUser"
            // becomes "Routed to user".
            model.Action = element.Attribute("action").Value.Humanize(LetterCasing.Sentence);
            model.Comments = element.Element("Comments")?.Value;
            model.RoutedToUser = element.Element("RoutedToUser")?.Value;
            model.RoutedFromUser = element.Element("RoutedFromUser")?.Value;
            model.RoutedFromPage = element.Element("RoutedFromPage")?.Value;
            model.RoutedToPage = element.Element("RoutedToPage")?.Value;
            model.RejectedFromPage = element.Element("RejectedFromPage")?.Value;
            model.RejectedFromUser = element.Element("RejectedFromUser")?.Value;
            model.UploadState = element.Element("Upload")?.Attribute("status")?.Value;
            model.UploadMessage = element.Element("Upload")?.Value;

            return model;
        }

        public string UploadMessage { get; set; }
        public string UploadState { get; set; }
        public string RoutedToPage { get; set; }
        public string RoutedFromPage { get; set; }
        public string RoutedFromUser { get; set; }
        public string RoutedToUser { get; private set; }
        public string Comments { get; private set; }
        public string Action { get; private set; }
        public string User { get; private set; }
        public DateTime DateTime { get; private set; }
        public string RejectedFromPage { get; set; }
        public string RejectedFromUser { get; set; }
        public string FriendlyDateTime { get; set; }
    }
}
