using System;

namespace PriraTor.WebApps.Administration.Infrastructure.Models.SMTP
{
    /// <summary>
    /// A stored rule deciding what the SMTP server does with a received message.
    /// </summary>
    public class SmtpRule
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
    }
}
