/*
 * Summary models for a received message: the To, Cc and Bcc lists, sender, subject, a timestamp,
 * whether the body is HTML, and each attachment's name and size.
 */
using System;

namespace WelroMex.API.Administration.SMTP.Models
{
    public class AttachmentSummary
    {
        public string Name { get; set; }
        public long Size { get; set; }
    }

    public class MessageSummary
    {
        public string[] To { get; set; }
        public string[] Cc { get; set; }
        public string[] Bcc { get; set; }
        public string From { get; set; }
        public string Subject { get; set; }
        public AttachmentSummary[] Attachments { get; set; }
        public DateTimeOffset Timestamp { get; set; }
        public bool Html { get; set; }
    }
}
