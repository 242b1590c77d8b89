/*
 * Contact details for a form; the email is checked twice, by the data-annotation attribute and by
 * a FluentValidation rule that reports a fixed message.
 */
using FluentValidation;

using System.ComponentModel.DataAnnotations;

namespace WelroMex.API.Pages.Forms.Management.Models
{
    public class Contact
    {
        [EmailAddress]
        public string Email { get; set; }
        public string UserId { get; set; }
    }

    public class ContactValidator : AbstractValidator<Contact>
    {
        public ContactValidator()
        {
            RuleFor((contact) => contact.Email)
                .EmailAddress()
                .WithMessage("Email address is not valid");
        }
    }
}
