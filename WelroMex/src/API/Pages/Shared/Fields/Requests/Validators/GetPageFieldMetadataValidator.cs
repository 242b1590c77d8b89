/*
 * Rejects a GetPageFieldMetadata request unless its PageId passes FluentValidation's NotEmpty
 * rule.
 */
namespace WelroMex.API.Pages.Shared.Fields.Requests.Validators
{
  using FluentValidation;

  public class GetPageFieldMetadataValidator : AbstractValidator<GetPageFieldMetadata>
  {
    public GetPageFieldMetadataValidator()
    {
      RuleFor(request => request.PageId).NotEmpty();
    }
  }
}
