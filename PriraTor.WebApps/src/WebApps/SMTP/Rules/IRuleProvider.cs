using System.Collections.Generic;

namespace PriraTor.WebApps.SMTP.Rules
{
    /// <summary>
    /// The configured rules, in the order they run. The site hands them in from its settings.
    /// </summary>
    public interface IRuleProvider
    {
        IEnumerable<Rule> GetRules();
    }
}
