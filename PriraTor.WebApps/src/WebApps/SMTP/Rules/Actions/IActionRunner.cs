using System.Threading;
using System.Threading.Tasks;
using MimeKit;

namespace PriraTor.WebApps.SMTP.Rules.Actions
{
    public interface IActionRunner
    {
        /// <summary>
        /// Runs the action on the message and gives the message's new status.
        /// </summary>
        Task<MailItemStatus> Run(ActionDefinition action, ReceivedMessage message, MimeMessage content, CancellationToken cancellationToken);
    }

    /// <summary>
    /// The runner of one kind of action; the action factory resolves runners by this type.
    /// </summary>
    public interface IActionRunner<TAction> : IActionRunner where TAction : ActionDefinition
    {
    }

    public abstract class ActionRunner<TAction> : IActionRunner<TAction> where TAction : ActionDefinition
    {
        public Task<MailItemStatus> Run(ActionDefinition action, ReceivedMessage message, MimeMessage content, CancellationToken cancellationToken)
        {
            return Run((TAction)action, message, content, cancellationToken);
        }

        protected abstract Task<MailItemStatus> Run(TAction action, ReceivedMessage message, MimeMessage content, CancellationToken cancellationToken);
    }
}
