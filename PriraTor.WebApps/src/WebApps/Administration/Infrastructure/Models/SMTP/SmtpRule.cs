using System;
using System.Collections.Generic;
using PriraTor.WebApps.SMTP.Rules;
using PriraTor.WebApps.SMTP.Rules.Actions;
using PriraTor.WebApps.SMTP.Rules.Conditions;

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
        public Operator Operator { get; set; }
        public List<ConditionDefinition> Conditions { get; set; } = new List<ConditionDefinition>();
        public ActionDefinition Action { get; set; }
    }
}
