/*
 * Turns an action definition into the runner that carries it out.
 */
namespace PriraTor.WebApps.SMTP.Rules.Actions
{
    public interface IActionFactory
    {
        IActionRunner Create(ActionDefinition action);
    }
}
