/*
 * Removes an attachment from a forms session by passing the request's session and attachment ids
 * to the session service. The service's own boolean is returned as it is. Any exception, including
 * one raised by cancellation, is logged with both ids and turned into false, so callers never see
 * it thrown.
 */
using System.Threading;
using System.Threading.Tasks;
using PriraTor.WebApps.Forms.Sessions;
using WelroMex.MVC.Pages.Forms.Requests;
using MediatR;

namespace WelroMex.MVC.Pages.Forms.Requests.Handlers
{
    using System;
    using PriraTor.WebApps.Forms.Sessions.Commands;
    using Serilog;

    /// <summary>
    /// Request for action to delete attachment from forms session
    /// </summary>
    public class DeleteAttachmentRequestHandler : IRequestHandler<DeleteAttachmentRequest, bool>
    {
        private readonly ISessionService _sessionService;
        /// <summary>
        /// Logger tagged with this handler's type as its source context, written to only on the
        /// failure path.
        /// </summary>
        private ILogger _logger = Log.ForContext<DeleteAttachmentRequestHandler>();

        /// <summary>
        ///		Public constructor
        /// </summary>   
        public DeleteAttachmentRequestHandler(
            IMediator mediator,
            ISessionService sessionService)
            => _sessionService = sessionService;

        /// <summary>
        ///		Run the request
        /// </summary>
        public async Task<bool> Handle(DeleteAttachmentRequest message, CancellationToken cancellationToken)
        {
            await guard(message);

            try
            {
                return await _sessionService.RemoveAttachment(message.SessionId, message.AttachmentId, cancellationToken);
            }
            catch (Exception e)
            {
                // The structured properties attachmentId and sessionId are filled, in that order,
                // from the message.
                _logger.Error(e, "Attachment {attachmentId} could not be removed from session {sessionId}", message.AttachmentId, message.SessionId);
                return false;
            }
        }

        private Task guard(DeleteAttachmentRequest message)
        {
            return Task.CompletedTask;
        }
    }
}
