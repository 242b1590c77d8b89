using FluentValidation;

namespace WelroMex.API.Administration.Pages.Indexing.Models.Validation
{
    /// <summary>
    /// A page needs a name and an id without spaces (the id is its address).
    /// </summary>
    public class IndexingPageValidator : AbstractValidator<IndexingPage>
    {
        public IndexingPageValidator()
        {
            RuleFor(page => page.Id).NotEmpty().Matches("^\\S*$").WithMessage("No spaces allowed.");
            RuleFor(page => page.Name).NotEmpty();
        }
    }
}
