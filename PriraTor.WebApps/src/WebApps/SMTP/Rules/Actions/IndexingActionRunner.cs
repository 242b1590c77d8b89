/*
 * Runs an indexing action by turning a parsed MIME message into one or more files. Each file is
 * buffered in memory and passed to the message indexer, with the action as the target. A message
 * without attachments is written whole under its id with an .eml name. Otherwise each MimePart
 * attachment is decoded to its bytes, and each attached message is written in MIME form. The
 * status is Processed once every file has been handed over. An exception from the indexer
 * propagates to the caller.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MimeKit;
using Serilog;

namespace PriraTor.WebApps.SMTP.Rules.Actions
{
    /// <summary>
    /// Hands each attachment of the message to the indexing queue as a file; a message without
    /// attachments goes whole, as an .eml file.
    /// </summary>
    public class IndexingActionRunner : ActionRunner<IndexingActionDefinition>
    {
        private readonly ILogger _logger = Log.ForContext<IndexingActionRunner>();
        private readonly IMessageIndexer _indexer;

        public IndexingActionRunner(IMessageIndexer indexer)
        {
            _indexer = indexer;
        }

        protected override async Task<MailItemStatus> Run(IndexingActionDefinition action, ReceivedMessage message, MimeMessage content, CancellationToken cancellationToken)
        {
            var attachments = content.Attachments.ToList();

            if (attachments.Count == 0)
            {
                await index(action, message.Id.ToString("N") + ".eml", stream => content.WriteToAsync(stream, cancellationToken), cancellationToken);
            }

            foreach (var attachment in attachments)
            {
                switch (attachment)
                {
                    case MimePart part:
                        // FileName can be null, and all such attachments then share the name
                        // "attachment".
                        await index(action, part.FileName ?? "attachment", stream => part.Content.DecodeToAsync(stream, cancellationToken), cancellationToken);
                        break;
                    case MessagePart part:
                        await index(action, part.ContentDisposition?.FileName ?? "message.eml", stream => part.Message.WriteToAsync(stream, cancellationToken), cancellationToken);
                        break;
                }
            }

            // Max gives a count of 1 for the whole-message case.
            _logger.Debug("Message {messageId} handed to indexing ({count} file(s))", message.Id, Math.Max(attachments.Count, 1));
            return MailItemStatus.Processed;
        }

        private async Task index(IndexingActionDefinition action, string fileName, Func<Stream, Task> write, CancellationToken cancellationToken)
        {
            using (var stream = new MemoryStream())
            {
                // The writer fills the memory stream completely, and the stream is rewound, so the
                // indexer reads the file from the start.
                await write(stream);
                stream.Position = 0;
                await _indexer.Index(action, fileName, stream, cancellationToken);
            }
        }
    }
}
