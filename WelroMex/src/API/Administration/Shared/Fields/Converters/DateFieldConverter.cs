/*
 * Copies date field settings in both directions between the API model DateField and the PriraTor
 * DateField, with one AutoMapper type converter for each direction. Each Convert fills the
 * destination AutoMapper passes in, or a new object when that is null. It sets one property at a
 * time and returns the object. The two directions do not mirror each other exactly: ShowInSummary
 * and FieldType are written only towards the PriraTor field.
 */
using AutoMapper;
using PriraTor.WebApps.Administration.Fields;
using WelroMex.API.Administration.Shared.Fields.Models;
using DateField = WelroMex.API.Administration.Shared.Fields.Models.DateField;

namespace WelroMex.API.Administration.Shared.Fields.Converters
{
    public class DateFieldConverter : ITypeConverter<DateField, PriraTor.WebApps.Administration.Fields.DateField>, ITypeConverter<PriraTor.WebApps.Administration.Fields.DateField, DateField>
    {
        /// <summary>
        /// Maps the field's names onto the model's shorter ones, e.g. FieldName to Id, DisplayName
        /// to Name and ValidationMandatory to Mandatory. field must be non-null, because its
        /// members are read directly.
        /// </summary>
        public DateField Convert(PriraTor.WebApps.Administration.Fields.DateField field, DateField model, ResolutionContext context) {
            // Reuses an existing destination so AutoMapper can map onto an object it already
            // holds. Only the properties below are overwritten; any others keep their old values.
            model                          = model ?? new DateField();
            model.Disabled                 = field.Disabled;
            model.Id                       = field.FieldName;
            model.Name                     = field.DisplayName;
            model.Mandatory                = field.ValidationMandatory;
            model.ValidationMessage        = field.ValidationMessage;
            model.Regex                    = field.ValidationRegex;
            model.RegexMessage             = field.ValidationRegexMessage;
            model.Values                   = field.FieldValue;
            model.Default                  = field.DefaultValue;
            model.ReadOnly                 = field.ReadOnly;
            model.Hidden                   = field.Hidden;
            model.Format                   = field.Format;
            model.PastDatesOnly            = field.PastDatesOnly;
            model.FutureDatesOnly          = field.FutureDatesOnly;
            model.DefaultToday             = field.DefaultToday;
            model.StartDate                = field.StartDate;
            model.EndDate                  = field.EndDate;
            model.StartDateFieldId         = field.StartDateFieldId;
            model.StartDateOffset          = field.StartDateOffset;
            model.EndDateFieldId           = field.EndDateFieldId;
            model.EndDateOffset            = field.EndDateOffset;

            
            return model;
        }

        /// <summary>
        /// Fills a reused or new PriraTor field from model, which must be non-null, reversing the
        /// renaming done by the method above.
        /// </summary>
        public PriraTor.WebApps.Administration.Fields.DateField Convert(DateField model, PriraTor.WebApps.Administration.Fields.DateField field, ResolutionContext context) {
            field                          = field ?? new PriraTor.WebApps.Administration.Fields.DateField();
            field.DisplayName              = model.Name;
            field.FieldName                = model.Id;
            field.Disabled                 = model.Disabled;
            field.FieldValue               = model.Values;
            field.ValidationMandatory      = model.Mandatory;
            field.ValidationMessage        = model.ValidationMessage;
            field.ValidationRegex          = model.Regex;
            field.ValidationRegexMessage   = model.RegexMessage;
            // ShowInSummary is carried only in this direction; the other Convert never reads it
            // back into the model.
            field.ShowInSummary            = model.ShowInSummary;
            field.DefaultValue             = model.Default;
            field.ReadOnly                 = model.ReadOnly;
            field.Hidden                   = model.Hidden;
            field.Format                   = model.Format;
            // FieldType is set to Date whatever the destination held before, so a reused field
            // object is always marked as a date field.
            field.FieldType                = FieldTypes.Date;
            field.PastDatesOnly            = model.PastDatesOnly;
            field.FutureDatesOnly          = model.FutureDatesOnly;
            field.DefaultToday             = model.DefaultToday;
            field.StartDate                = model.StartDate;
            field.EndDate                  = model.EndDate;
            field.StartDateFieldId         = model.StartDateFieldId;
            field.StartDateOffset          = model.StartDateOffset;
            field.EndDateFieldId           = model.EndDateFieldId;
            field.EndDateOffset            = model.EndDateOffset;

            return field;
        }
    }
}
