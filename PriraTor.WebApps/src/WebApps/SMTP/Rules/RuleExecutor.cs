/*
 * Applies the configured rules to one received message. Each rule's conditions are built and
 * evaluated, and for each matching rule the action factory resolves a runner and runs its action.
 * The result starts as Hold and becomes the status of the last action run. A Removed status stops
 * the loop. Conditions are built again on every evaluation, so nothing is cached between messages
 * or rules.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MimeKit;
using PriraTor.WebApps.SMTP.Rules.Actions;
using PriraTor.WebApps.SMTP.Rules.Conditions;
using Serilog;

namespace PriraTor.WebApps.SMTP.Rules
{
    /// <summary>
    /// Takes the rules afresh for each message, so rule changes apply at once. After a delete no
    /// further rule runs, since the content is gone.
    /// </summary>
    public class RuleExecutor : IRuleExecutor
    {
        private readonly ILogger _logger = Log.ForContext<RuleExecutor>();
        private readonly IRuleProvider _rules;
        private readonly IConditionFactory _conditions;
        private readonly IActionFactory _actions;

        public RuleExecutor(IRuleProvider rules, IConditionFactory conditions, IActionFactory actions)
        {
            _rules = rules;
            _conditions = conditions;
            _actions = actions;
        }

        public async Task<MailItemStatus> Execute(ReceivedMessage message, MimeMessage content, CancellationToken cancellationToken)
        {
            var status = MailItemStatus.Hold;

            foreach (var rule in _rules.GetRules())
            {
                // A rule without an action is skipped even when its conditions match, so it never
                // changes the status.
                if (rule.Action == null || !matches(rule, message, content))
                {
                    continue;
                }

                _logger.Debug("Message {messageId} matches rule {ruleId} ({ruleName}), running {action}", message.Id, rule.Id, rule.Name, rule.Action.GetType().Name);
                // Each run replaces the previous status. A relay gives Processed, but a later
                // matching rule's status overwrites it.
                status = await _actions.Create(rule.Action).Run(rule.Action, message, content, cancellationToken);

                if (status == MailItemStatus.Removed)
                {
                    break;
                }
            }

            return status;
        }

        private bool matches(Rule rule, ReceivedMessage message, MimeMessage content)
        {
            // Null Conditions counts as none. An exception from Create, such as one for a bad
            // regular expression, leaves Execute.
            var conditions = (rule.Conditions ?? Enumerable.Empty<ConditionDefinition>())
                .Select(_conditions.Create)
                .ToList();

            if (conditions.Count == 0)
            {
                return true;
            }

            // All stops at the first false and Any at the first true. Any Operator value other
            // than And is treated as Or.
            return rule.Operator == Operator.And
                ? conditions.All(c => c.IsMatch(message, content))
                : conditions.Any(c => c.IsMatch(message, content));
        }
    }
}
