/*
 * FluentValidation rules for IsPublicForm whose only check is that FormId is not null, so an empty
 * string passes.
 */
using FluentValidation;

namespace WelroMex.MVC.Pages.Forms.Requests.Validators
{
    public class IsPublicFormValidator : AbstractValidator<IsPublicForm>
    {
        public IsPublicFormValidator()
        {
            RuleFor(form => form.FormId).NotNull();
        }
    }
}
