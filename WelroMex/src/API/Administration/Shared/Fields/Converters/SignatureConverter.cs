/*
 * Converts signature fields between the API model and the web-app SignatureField. It copies the
 * id, name, disabled flag and help text, and translates the model's Mandatory flag to and from the
 * field's Required flag.
 */
using AutoMapper;
using WelroMex.API.Administration.Shared.Fields.Models;

namespace WelroMex.API.Administration.Shared.Fields.Converters
{
    public class SignatureConverter : ITypeConverter<SignatureField, PriraTor.WebApps.Administration.Fields.SignatureField>, ITypeConverter<PriraTor.WebApps.Administration.Fields.SignatureField, SignatureField>
    {
        public SignatureField Convert(PriraTor.WebApps.Administration.Fields.SignatureField field, SignatureField model, ResolutionContext context)
        {
            model = model ?? new SignatureField();

            model.Id = field.FieldName;
            model.Name = field.DisplayName;
            model.Disabled = field.Disabled;
            // Required on the web-app side holds the same setting as Mandatory on the model, so a
            // mandatory signature survives the round trip.
            model.Mandatory = field.Required;
            model.HelpText = field.HelpText;

            return model;
        }

        public PriraTor.WebApps.Administration.Fields.SignatureField Convert(SignatureField model, PriraTor.WebApps.Administration.Fields.SignatureField field, ResolutionContext context)
        {
            // A new field is created only when AutoMapper passes no existing destination.
            field = field ?? new PriraTor.WebApps.Administration.Fields.SignatureField();

            field.DisplayName = model.Name;
            field.FieldName = model.Id;
            field.Disabled = model.Disabled;
            field.Required = model.Mandatory;
            field.HelpText = model.HelpText;

            return field;
        }
    }
}
