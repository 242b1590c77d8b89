/*
 * Identifies one attachment within a forms session by two Guids, and its MediatR handler answers
 * with a GetAttachmentResponse.
 */
using System;
using WelroMex.MVC.Pages.Forms.Models;
using MediatR;

namespace WelroMex.MVC.Pages.Forms.Requests
{
    public class GetAttachmentRequest : IRequest<GetAttachmentResponse>
    {
        public Guid SessionId { get; }

        public Guid AttachmentId { get; }

        public GetAttachmentRequest(Guid sessionId, Guid attachmentId)
        {
            SessionId = sessionId;
            AttachmentId = attachmentId;
        }
    }
}
