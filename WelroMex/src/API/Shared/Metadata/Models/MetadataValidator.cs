/*
 * FluentValidation rules for a metadata item; the one rule fails an Id that is null, empty or its
 * type's default.
 */
using PriraTor.WebApps.API.Contracts.Shared.Metadata;
using FluentValidation;

namespace WelroMex.API.Shared.Metadata.Models
{
    internal class MetadataValidator : AbstractValidator<MetadataItemModel>
    {
        public MetadataValidator()
        {
            RuleFor(model => model.Id).NotEmpty();
        }
    }
}
