/*
 * Copies lookup field settings, including the query, connection string and provider, in both
 * directions between the API LookupField model and the PriraTor LookupField, with one AutoMapper
 * converter per direction. Each Convert overwrites the listed properties on the destination
 * AutoMapper supplies, or on a new object when that is null, and returns it. Most values are
 * copied as they are. Only the display kind goes through context.Mapper, between the PriraTor
 * field type and the model's LookupDisplayType.
 */
using AutoMapper;
using PriraTor.WebApps.Administration.Fields;
using WelroMex.API.Administration.Shared.Fields.Models;
using LookupField = WelroMex.API.Administration.Shared.Fields.Models.LookupField;

namespace WelroMex.API.Administration.Shared.Fields.Converters
{
    public class LookupConverter : ITypeConverter<LookupField, PriraTor.WebApps.Administration.Fields.LookupField>, ITypeConverter<PriraTor.WebApps.Administration.Fields.LookupField, LookupField>
    {
        /// <summary>
        /// The model uses shorter names: FieldName becomes Id, DisplayName becomes Name,
        /// ProviderName becomes Provider and ValidationMandatory becomes Mandatory. ValidationRegex
        /// and its message become Regex and RegexMessage.
        /// </summary>
        public LookupField Convert(PriraTor.WebApps.Administration.Fields.LookupField field, LookupField model, ResolutionContext context) {
            model                                  = model ?? new LookupField();
            model.Id                               = field.FieldName;
            model.Name                             = field.DisplayName;
            model.Disabled                         = field.Disabled;
            // The field's FieldType decides how the lookup is displayed, so it is mapped to the
            // model's LookupDisplayType rather than copied. A mapping between those two types must
            // be registered with the mapper.
            model.Display                          = context.Mapper.Map<LookupDisplayType>(field.FieldType);
            model.Query                            = field.Query;
            model.ConnectionString                 = field.ConnectionString;
            model.Provider                         = field.ProviderName;
            model.Mandatory                        = field.ValidationMandatory;
            model.ValidationMessage                = field.ValidationMessage;
            model.AutoRefresh                      = field.AutoRefresh;
            model.ExcludeExistingValueOnRefresh    = field.ExcludeExistingValueOnRefresh;
            model.DisplayInline                    = field.DisplayInline;
            model.Regex                            = field.ValidationRegex;
            model.RegexMessage                     = field.ValidationRegexMessage;
            model.ReadOnly                         = field.ReadOnly;
            model.AutoComplete                     = field.AutoComplete;
            model.RequireResults                   = field.RequireResults;
            model.NoResultsValues                  = field.NoResultsValues;

            return model;
        }

        /// <summary>
        /// When a destination is passed in, any property this method does not set keeps its
        /// previous value.
        /// </summary>
        public PriraTor.WebApps.Administration.Fields.LookupField Convert(LookupField model, PriraTor.WebApps.Administration.Fields.LookupField field, ResolutionContext context) {
            field                                  = field ?? new PriraTor.WebApps.Administration.Fields.LookupField();
            field.DisplayName                      = model.Name;
            field.FieldName                        = model.Id;
            field.Disabled                         = model.Disabled;
            // FieldType takes the nested LookupType, so the model's Display is mapped back to that
            // type here.
            field.FieldType                        = context.Mapper.Map<PriraTor.WebApps.Administration.Fields.LookupField.LookupType>(model.Display);
            field.Query                            = model.Query;
            field.ConnectionString                 = model.ConnectionString;
            field.ProviderName                     = model.Provider;
            field.ValidationMandatory              = model.Mandatory;
            field.ValidationMessage                = model.ValidationMessage;
            field.AutoRefresh                      = model.AutoRefresh;
            field.ExcludeExistingValueOnRefresh    = model.ExcludeExistingValueOnRefresh;
            field.DisplayInline                    = model.DisplayInline;
            field.ValidationRegex                  = model.Regex;
            field.ValidationRegexMessage           = model.RegexMessage;
            field.ReadOnly                         = model.ReadOnly;
            field.AutoComplete                     = model.AutoComplete;
            field.RequireResults                   = model.RequireResults;
            field.NoResultsValues                  = model.NoResultsValues;

            return field;
        }
    }
}
