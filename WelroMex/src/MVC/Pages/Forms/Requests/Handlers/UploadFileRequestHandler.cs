/*
 * Stores one uploaded file as an attachment of a form session and returns the new id and the file
 * name. The request must carry exactly one file, otherwise a 400 is thrown before anything is
 * stored. Failures from the session service are logged with the session id and rethrown unchanged.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using Autofac;
using WelroMex.MVC.Pages.Forms.Models;
using MediatR;
using Serilog;
using PriraTor.WebApps.Forms.Sessions;

namespace WelroMex.MVC.Pages.Forms.Requests.Handlers
{
	public class UploadFileRequestHandler : IRequestHandler<UploadFileRequest, UploadFileResponse>
    {
	    private readonly HttpRequestBase _request;
		private readonly ISessionService _sessionService;

		private readonly ILogger _logger = Log.ForContext<UploadFileRequestHandler>();
        public UploadFileRequestHandler(HttpRequestBase request, ISessionService sessionService)
        {
            _request = request;
	        _sessionService = sessionService;
        }

        public async Task<UploadFileResponse> Handle(UploadFileRequest message, CancellationToken cancellationToken)
        {
	        await guard(message);

	        Guid attachmentId = default;

			if(_request.Files.Count != 1)
		           throw new HttpException(400, "Too many/few files being uploaded");

	        // The null check covers an empty entry and gives the same 400 response.
	        var file = _request.Files.Get(0);

	        if(file == null)
		        throw new HttpException(400, "Too many/few files being uploaded");

	        try
	        {
		        attachmentId = await _sessionService.AddAttachment(message.SessionId, file.FileName,
					file.InputStream, cancellationToken);
	        }
	        catch (Exception e)
	        {
		        _logger.Error(e, "Failed to add attachment to session {sessionId}", message.SessionId);
		        throw;
	        }

	        _logger.Debug("Successfully uploaded attachment {attachmentId} to session {sessionId}", attachmentId, message.SessionId);

	        // The "D" format is the hyphenated 36-character form, e.g.
	        // 0f8fad5b-d9cb-469f-a165-70867728950e.
	        return new UploadFileResponse
	        {
		        Name = file.FileName,
		        Id = attachmentId.ToString("D")
	        };
		}

	    private Task guard(UploadFileRequest message)
	    {
		    return Task.CompletedTask;
	    }
    }
}
