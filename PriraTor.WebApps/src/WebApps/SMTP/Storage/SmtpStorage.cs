using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Serilog;

namespace PriraTor.WebApps.SMTP.Storage
{
    /// <summary>
    /// Stores a message accepted by the SMTP server: the content in the message store, then the
    /// envelope as a pending message, which the mail service takes up on its next run.
    /// </summary>
    public class SmtpStorage
    {
        private readonly ILogger _logger = Log.ForContext<SmtpStorage>();
        private readonly IMessageStore _store;
        private readonly IMessageRepository _repository;

        public SmtpStorage(IMessageStore store, IMessageRepository repository)
        {
            _store = store;
            _repository = repository;
        }

        public async Task<Guid> Save(string sender, IEnumerable<string> recipients, Stream content, CancellationToken cancellationToken)
        {
            var message = new ReceivedMessage
            {
                Id = Guid.NewGuid(),
                Received = DateTimeOffset.Now,
                Status = MailItemStatus.Pending,
                Sender = sender ?? string.Empty,
                Recipients = recipients.ToArray()
            };

            await _store.Save(message.Id, content, cancellationToken);
            await _repository.Add(message, cancellationToken);

            _logger.Information("Received message {messageId} from {sender} for {recipients}", message.Id, message.Sender, message.Recipients);
            return message.Id;
        }
    }
}
