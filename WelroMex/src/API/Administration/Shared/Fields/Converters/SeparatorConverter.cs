/*
 * Converts separators between the API Separator model and the web-app PageSeperator. It copies the
 * id, name, optional and disabled flags, and pairs the model's InformationText with the field's
 * HelpText.
 */
using AutoMapper;
using WelroMex.API.Administration.Shared.Fields.Models;

namespace WelroMex.API.Administration.Shared.Fields.Converters
{
    public class SeparatorConverter : ITypeConverter<Separator, PriraTor.WebApps.Administration.Fields.PageSeperator>, ITypeConverter<PriraTor.WebApps.Administration.Fields.PageSeperator, Separator>
    {
        public Separator Convert(PriraTor.WebApps.Administration.Fields.PageSeperator field, Separator model, ResolutionContext context)
        {
            // A null destination is replaced by a new Separator; otherwise the given one is filled
            // in place.
            model = model ?? new Separator();

            model.Id = field.FieldName;
            model.Name = field.DisplayName;
            model.InformationText = field.HelpText;
            model.Optional = field.Optional;
            model.Disabled = field.Disabled;

            return model;
        }

        public PriraTor.WebApps.Administration.Fields.PageSeperator Convert(Separator model, PriraTor.WebApps.Administration.Fields.PageSeperator field, ResolutionContext context)
        {
            field = field ?? new PriraTor.WebApps.Administration.Fields.PageSeperator();

            field.DisplayName = model.Name;
            field.FieldName = model.Id;
            // The reverse direction writes the same pairs back, so all five properties round-trip
            // unchanged.
            field.HelpText = model.InformationText;
            field.Optional = model.Optional;
            field.Disabled = model.Disabled;

            return field;
        }
    }
}
