/*
 * Rejects a GetSavedDetailsRequest when FormId, SavedId or User is null, though empty strings
 * still pass these NotNull rules.
 */
using FluentValidation;

namespace WelroMex.MVC.Pages.Forms.Requests.Validators
{
    public class SavedValidator : AbstractValidator<GetSavedDetailsRequest>
    {
        public SavedValidator()
        {
            RuleFor(saved => saved.FormId).NotNull();
            RuleFor(saved => saved.SavedId).NotNull();
            RuleFor(saved => saved.User).NotNull();
        }
    }
}
