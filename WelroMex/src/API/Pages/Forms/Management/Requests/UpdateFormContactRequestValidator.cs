/*
 * Validates the posted contact by delegating to ContactValidator as a child validator for the
 * Contact property.
 */
using WelroMex.API.Pages.Forms.Management.Models;
using FluentValidation;

namespace WelroMex.API.Pages.Forms.Management.Requests
{
    public class UpdateFormContactRequestValidator : AbstractValidator<UpdateFormContactRequest>
    {
        public UpdateFormContactRequestValidator()
        {
            RuleFor(request => request.Contact).SetValidator(new ContactValidator());
        }
    }
}
