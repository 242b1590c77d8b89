/*
 * Command that replaces a form's contact with the posted Contact, identified by form id; it has no
 * response value.
 */
using System;
using WelroMex.API.Pages.Forms.Management.Models;
using MediatR;

namespace WelroMex.API.Pages.Forms.Management.Requests
{
    public class UpdateFormContactRequest : IRequest
    {
        public Guid FormId { get; }
        public Contact Contact { get; }

        public UpdateFormContactRequest(Guid formId, Contact contact)
        {
            FormId = formId;
            Contact = contact;
        }
    }
}
