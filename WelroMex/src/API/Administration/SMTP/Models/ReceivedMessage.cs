/*
 * A received message entry: its Guid id, the time it was received, its summary and a
 * MailItemStatus.
 */
using System;

namespace WelroMex.API.Administration.SMTP.Models
{
    public class ReceivedMessage
    {
        public Guid Id { get; set; }
        public DateTimeOffset Received { get; set; }
        public MessageSummary Summary { get; set; }
        public MailItemStatus Status { get; set; }
    }
}
