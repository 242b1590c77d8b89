using System;

namespace PriraTor.WebApps.SMTP.Rules.Actions
{
    /// <summary>
    /// Gives the runner of an action by resolving <see cref="IActionRunner{TAction}"/> for the
    /// action's type.
    /// </summary>
    public class ResolvingActionFactory : IActionFactory
    {
        private readonly Func<Type, IActionRunner> _resolve;

        public ResolvingActionFactory(Func<Type, IActionRunner> resolve)
        {
            _resolve = resolve;
        }

        public IActionRunner Create(ActionDefinition action)
        {
            return _resolve(typeof(IActionRunner<>).MakeGenericType(action.GetType()));
        }
    }
}
