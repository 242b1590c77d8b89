/*
 * Converts between the PriraTor connector lookup field and the API integration lookup model, with
 * one AutoMapper converter per direction. Each Convert fills the destination it is given, or a new
 * object when that is null. Setting arrays and the display type are mapped through context.Mapper,
 * so those mappings must exist on the same mapper.
 */
using AutoMapper;
using PriraTor.WebApps.Administration.Fields;
using PriraTor.WebApps.Administration.Fields.Integration;
using WelroMex.API.Administration.Integrations.Models;
using WelroMex.API.Administration.Shared.Fields.Models;

namespace WelroMex.API.Administration.Shared.Fields.Converters
{
    public class IntegrationLookupFieldConverter : ITypeConverter<ConnectorLookupField, IntegrationLookupField>, ITypeConverter<IntegrationLookupField, ConnectorLookupField>
    {
        public IntegrationLookupField Convert(ConnectorLookupField field, IntegrationLookupField model, ResolutionContext context) {
            model          = model ?? new IntegrationLookupField();
            model.Id       = field.FieldName;
            model.Name     = field.DisplayName;
            // The connector source becomes the model's integration InstanceId, and the action
            // becomes its ActionId. A new configuration object replaces any that the destination
            // held.
            model.Integration = new IntegrationLookupConfiguration()
                                {
                                    ActionId   = field.IntegrationAction,
                                    InstanceId = field.ConnectorSource,
                                    Settings   = context.Mapper.Map<SettingValue[]>(field.Settings)
                                };
            model.Display  = new IntegrationLookupDisplay()
                             {
                                 Type = context.Mapper.Map<IntegrationLookupDisplayType>(field.Type)
                             };
            model.Disabled = field.Disabled;
            model.Required = field.ValidationMandatory;

            return model;
        }

        /// <summary>
        /// model.Integration and model.Display must be non-null, because their members are read
        /// directly.
        /// </summary>
        public ConnectorLookupField Convert(IntegrationLookupField model, ConnectorLookupField field, ResolutionContext context) {
            field                      = field ?? new ConnectorLookupField();
            field.DisplayName          = model.Name;
            field.FieldName            = model.Id;
            field.ConnectorSource      = model.Integration.InstanceId;
            field.IntegrationAction    = model.Integration.ActionId;
            field.Settings             = context.Mapper.Map<SavedSetting[]>(model.Integration.Settings);
            field.Disabled             = model.Disabled;
            // The display type is mapped back to ConnectorLookupFieldType through the mapper, as
            // the other direction does for the opposite conversion.
            field.Type                 = context.Mapper.Map<ConnectorLookupFieldType>(model.Display.Type);
            field.ValidationMandatory  = model.Required;

            return field;
        }
    }
}
