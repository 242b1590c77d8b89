/*
 * Runs a delete action: removes the message's content from the message store and reports the
 * message as Removed.
 */
using System.Threading;
using System.Threading.Tasks;
using MimeKit;
using PriraTor.WebApps.SMTP.Storage;

namespace PriraTor.WebApps.SMTP.Rules.Actions
{
    public class DeleteActionRunner : ActionRunner<DeleteActionDefinition>
    {
        private readonly IMessageStore _store;

        public DeleteActionRunner(IMessageStore store)
        {
            _store = store;
        }

        /// <summary>
        /// The MIME content is not used; the message id alone selects what the store deletes.
        /// </summary>
        protected override async Task<MailItemStatus> Run(DeleteActionDefinition action, ReceivedMessage message, MimeMessage content, CancellationToken cancellationToken)
        {
            await _store.Delete(message.Id, cancellationToken);
            return MailItemStatus.Removed;
        }
    }
}
