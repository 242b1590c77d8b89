/*
 * Targets one forms session by Guid, and its MediatR handler answers with an UploadFileResponse.
 */
using System;
using WelroMex.MVC.Pages.Forms.Models;
using MediatR;

namespace WelroMex.MVC.Pages.Forms.Requests
{
    public class UploadFileRequest : IRequest<UploadFileResponse>
    {
        public Guid SessionId { get; }

        public UploadFileRequest(Guid sessionId)
        {
            SessionId = sessionId;
        }
    }
}
