/*
 * Carries the savedId route value from the delete endpoint, stored as FormId; it returns no data.
 */
using System;
using MediatR;

namespace WelroMex.API.Pages.Forms.Requests
{
    public class DeleteSavedFormRequest : IRequest
    {
        public Guid FormId { get; }

        public DeleteSavedFormRequest(Guid formId)
        {
            FormId = formId;
        }
    }
}
