using System;
using System.Collections.Generic;
using PriraTor.WebApps.SMTP.Rules.Actions;
using PriraTor.WebApps.SMTP.Rules.Conditions;

namespace PriraTor.WebApps.SMTP.Rules
{
    /// <summary>
    /// A mail rule: when its conditions match (joined by the operator; a rule without conditions
    /// matches every message), its action runs.
    /// </summary>
    public class Rule
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public Operator Operator { get; set; }

        public List<ConditionDefinition> Conditions { get; set; } = new List<ConditionDefinition>();

        public ActionDefinition Action { get; set; }
    }
}
