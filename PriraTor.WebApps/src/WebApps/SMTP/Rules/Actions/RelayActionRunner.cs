/*
 * Relays a message that a rule matched to another SMTP server over a new MailKit connection, then
 * reports it as processed. The envelope sender is the received message's sender when it has one;
 * otherwise it is the content's Sender or its first From mailbox. The envelope recipients come
 * from the received message, not from the headers. One client connects, optionally authenticates,
 * sends and disconnects, in that order. Any failure leaves the method as an exception rather than
 * as a status.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MailKit.Net.Smtp;
using MailKit.Security;
using MimeKit;
using Serilog;

namespace PriraTor.WebApps.SMTP.Rules.Actions
{
    /// <summary>
    /// Sends the message on to the configured host with its original envelope (so Bcc recipients
    /// still get it). With RequiresSsl the connection is TLS from the start on port 465 and
    /// STARTTLS elsewhere.
    /// </summary>
    public class RelayActionRunner : ActionRunner<RelayActionDefinition>
    {
        private readonly ILogger _logger = Log.ForContext<RelayActionRunner>();

        protected override async Task<MailItemStatus> Run(RelayActionDefinition action, ReceivedMessage message, MimeMessage content, CancellationToken cancellationToken)
        {
            // RequiresSsl with port 587 gives StartTls, and with port 465 gives SslOnConnect.
            // Without RequiresSsl the connection is plain on any port.
            var security = !action.RequiresSsl
                ? SecureSocketOptions.None
                : action.Port == 465 ? SecureSocketOptions.SslOnConnect : SecureSocketOptions.StartTls;

            // With no envelope sender, First() throws InvalidOperationException when the content
            // has neither a Sender nor a From mailbox.
            var sender = string.IsNullOrEmpty(message.Sender)
                ? content.Sender ?? content.From.Mailboxes.First()
                : new MailboxAddress(string.Empty, message.Sender);
            var recipients = message.Recipients.Select(r => new MailboxAddress(string.Empty, r)).ToList();

            using (var client = new SmtpClient())
            {
                await client.ConnectAsync(action.Host, action.Port, security, cancellationToken);

                if (action.RequiresAuthentication)
                {
                    await client.AuthenticateAsync(action.Username, action.Password, cancellationToken);
                }

                // Passing sender and recipients explicitly makes MailKit use them for MAIL FROM
                // and RCPT TO in place of the headers.
                await client.SendAsync(content, sender, recipients, cancellationToken);
                await client.DisconnectAsync(true, cancellationToken);
            }

            _logger.Debug("Relayed message {messageId} to {host}:{port}", message.Id, action.Host, action.Port);
            // This status is returned only after a successful send and disconnect.
            return MailItemStatus.Processed;
        }
    }
}
