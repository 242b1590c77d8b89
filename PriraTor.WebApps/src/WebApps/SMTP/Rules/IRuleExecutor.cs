using System.Threading;
using System.Threading.Tasks;
using MimeKit;

namespace PriraTor.WebApps.SMTP.Rules
{
    public interface IRuleExecutor
    {
        /// <summary>
        /// Runs the action of every matching rule, in rule order, and gives the message's new
        /// status: <see cref="MailItemStatus.Hold"/> when no rule matched.
        /// </summary>
        Task<MailItemStatus> Execute(ReceivedMessage message, MimeMessage content, CancellationToken cancellationToken);
    }
}
