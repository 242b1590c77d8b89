/*
 * Contract for turning a stored condition definition into a runnable ICondition.
 */
namespace PriraTor.WebApps.SMTP.Rules.Conditions
{
    public interface IConditionFactory
    {
        ICondition Create(ConditionDefinition definition);
    }
}
