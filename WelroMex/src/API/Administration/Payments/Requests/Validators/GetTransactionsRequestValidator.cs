/*
 * Flags a Take below 50 with warning severity, and skips the rule when Take is null. So Take 20
 * draws a warning, while Take 50 or an omitted Take passes.
 */
using FluentValidation;

namespace WelroMex.API.Administration.Payments.Requests.Validators
{
    public class GetTransactionsRequestValidator : AbstractValidator<GetTransactionsRequest>
    {
        public GetTransactionsRequestValidator()
        {
            RuleFor(request => request.Take)
                .GreaterThanOrEqualTo(50)
                .When(request => request.Take != null).WithSeverity(Severity.Warning);
        }
    }
}
