/*
 * Maps a payment field in both directions between the API model and the PriraTor field, copying
 * only its identity and disabled state.
 */
using AutoMapper;
using PriraTor.WebApps.Administration.Fields;
using WelroMex.API.Administration.Shared.Fields.Models;
using PaymentField = WelroMex.API.Administration.Shared.Fields.Models.PaymentField;

namespace WelroMex.API.Administration.Shared.Fields.Converters
{
    public class PaymentConverter : ITypeConverter<PaymentField, PriraTor.WebApps.Administration.Fields.PaymentField>, ITypeConverter<PriraTor.WebApps.Administration.Fields.PaymentField, PaymentField>
    {
        /// <summary>
        /// Only Id, Name and Disabled are carried over; any other properties of a reused
        /// destination model keep their values.
        /// </summary>
        public PaymentField Convert(PriraTor.WebApps.Administration.Fields.PaymentField field, PaymentField model, ResolutionContext context) {
            model          = model ?? new PaymentField();
            model.Id       = field.FieldName;
            model.Name     = field.DisplayName;
            model.Disabled = field.Disabled;

            return model;
        }

        public PriraTor.WebApps.Administration.Fields.PaymentField Convert(PaymentField model, PriraTor.WebApps.Administration.Fields.PaymentField field, ResolutionContext context) {
            // Creates the field when AutoMapper supplies no destination, so the caller always gets
            // a non-null result.
            field             = field ?? new PriraTor.WebApps.Administration.Fields.PaymentField();
            field.DisplayName = model.Name;
            field.FieldName   = model.Id;
            field.Disabled    = model.Disabled;

            return field;
        }
    }
}
