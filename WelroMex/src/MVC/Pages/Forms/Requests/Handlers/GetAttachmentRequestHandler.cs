/*
 * Copies one attachment of a form session into a new temporary file and returns that file with the
 * attachment's stored name. The attachment is looked up in the session first, so an unknown id
 * answers 404 before any data is read.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using PriraTor.WebApps.Forms.Sessions;
using WelroMex.MVC.Pages.Forms.Models;
using MediatR;
using Serilog;
using ILogger = Serilog.ILogger;

namespace WelroMex.MVC.Pages.Forms.Requests.Handlers
{
    using System.IO.Abstractions;
    
    public class GetAttachmentRequestHandler : IRequestHandler<GetAttachmentRequest, GetAttachmentResponse>
    {
        private readonly IFileSystem _fileSystem;
        private readonly ISessionService _sessionService;
        private readonly ILogger _logger = Log.ForContext<GetAttachmentRequestHandler>(); 

        public GetAttachmentRequestHandler(IFileSystem fileSystem, ISessionService sessionService)
        {
            _fileSystem = fileSystem;
            _sessionService = sessionService;
        }

        public async Task<GetAttachmentResponse> Handle(GetAttachmentRequest message, CancellationToken cancellationToken)
        {
            await guard(message);
            var sessionId = message.SessionId;
            var attachmentId = message.AttachmentId;
            
            _logger.Debug("Requested reading of attachment {attachmentId} from session {sessionId}", attachmentId, sessionId);
            
            // GetTempFileName creates an empty file on disk, which lets the Truncate open below
            // succeed, since Truncate requires an existing file.
            var tempFile = _fileSystem.FileInfo.FromFileName(_fileSystem.Path.GetTempFileName());
            _logger.Debug("Created temporary file {path}", tempFile);
            
            var session = await _sessionService.GetSession(sessionId, cancellationToken);
            var attachment = session.Attachments.FirstOrDefault(a => a.Id == attachmentId);
            if (attachment == null)
                throw new HttpException(404, "Attachment not found");
            
            // The stream is disposed before the file is handed back, so all written data is
            // flushed first.
            using (var fs = tempFile.Open(System.IO.FileMode.Truncate))
            {
                await _sessionService.ReadAttachment(sessionId, attachmentId, fs, cancellationToken);
            }
            _logger.Debug("Successfully copied data of attachment {attachmentId} from session {sessionId}", attachmentId, sessionId);
            
            
            // The returned file is the temporary copy; the name comes from the attachment
            // metadata, not from the file on disk.
            return new GetAttachmentResponse(attachment.Name, (FileInfoBase)tempFile);
        }

        private Task guard(GetAttachmentRequest message)
        {
            return Task.CompletedTask;
        }
    }
}
