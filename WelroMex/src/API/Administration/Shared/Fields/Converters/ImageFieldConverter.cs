/*
 * Converts image fields between the API model and the web-app ImageField, copying only the
 * identifier, display name and disabled flag in each direction.
 */
using AutoMapper;
using WelroMex.API.Administration.Shared.Fields.Models;

namespace WelroMex.API.Administration.Shared.Fields.Converters
{
    public class ImageFieldConverter : ITypeConverter<PriraTor.WebApps.Administration.Fields.ImageField, ImageField>, ITypeConverter<ImageField, PriraTor.WebApps.Administration.Fields.ImageField>
    {
        public ImageField Convert(PriraTor.WebApps.Administration.Fields.ImageField field, ImageField model, ResolutionContext context)
        {
            // When AutoMapper supplies an existing model, it is updated in place; a new ImageField
            // is created only when the destination is null.
            model = model ?? new ImageField();

            model.Id = field.FieldName;
            model.Name = field.DisplayName;
            model.Disabled = field.Disabled;

            return model;
        }

        public PriraTor.WebApps.Administration.Fields.ImageField Convert(ImageField model, PriraTor.WebApps.Administration.Fields.ImageField field, ResolutionContext context)
        {
            field = field ?? new PriraTor.WebApps.Administration.Fields.ImageField();

            field.DisplayName = model.Name;
            field.FieldName = model.Id;
            field.Disabled = model.Disabled;

            return field;
        }
    }
}
