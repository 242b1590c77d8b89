using System;

namespace PriraTor.WebApps.SMTP
{
    /// <summary>
    /// A message the SMTP server accepted: its envelope and its processing status. The content is
    /// kept by the message store under the same id.
    /// </summary>
    public class ReceivedMessage
    {
        public Guid Id { get; set; }

        public DateTimeOffset Received { get; set; }

        public MailItemStatus Status { get; set; }

        /// <summary>
        /// The envelope sender (MAIL FROM); empty for a bounce.
        /// </summary>
        public string Sender { get; set; }

        /// <summary>
        /// The envelope recipients (RCPT TO), Bcc recipients included.
        /// </summary>
        public string[] Recipients { get; set; }
    }
}
