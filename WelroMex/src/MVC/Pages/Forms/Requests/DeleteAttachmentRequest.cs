/*
 * Carries the session and attachment ids that a MediatR handler uses to remove one attachment,
 * answering true or false.
 */
using System;
using PriraTor.WebApps.Forms.Sessions.Commands;
using MediatR;

namespace WelroMex.MVC.Pages.Forms.Requests
{
    public class DeleteAttachmentRequest : IRequest<bool>
    {
        public Guid SessionId { get; }

        public Guid AttachmentId { get; }

        public DeleteAttachmentRequest(Guid sessionId, Guid attachmentId)
            => (SessionId, AttachmentId) = (sessionId, attachmentId);
    }
}
