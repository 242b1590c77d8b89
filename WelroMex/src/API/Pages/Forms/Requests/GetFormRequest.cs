/*
 * Message asking for a single form by id; its handler must answer with a GetFormResponse.
 */
using System;
using MediatR;

namespace WelroMex.API.Pages.Forms.Requests
{
    public class GetFormRequest : IRequest<GetFormResponse>
    {
        public Guid FormId { get; }

        public GetFormRequest(Guid formId)
        {
            FormId = formId;
        }
    }
}
