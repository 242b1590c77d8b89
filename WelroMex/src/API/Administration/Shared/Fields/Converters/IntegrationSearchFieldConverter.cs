using AutoMapper;
using PriraTor.WebApps.Administration.Fields.Integration;
using WelroMex.API.Administration.Integrations.Models;
using WelroMex.API.Administration.Shared.Fields.Models;

namespace WelroMex.API.Administration.Shared.Fields.Converters
{
    /// <summary>
    /// Maps integration search fields to stored connector search fields and back.
    /// </summary>
    public class IntegrationSearchFieldConverter : ITypeConverter<ConnectorSearchField, IntegrationSearchField>, ITypeConverter<IntegrationSearchField, ConnectorSearchField>
    {
        /// <summary>
        /// The connector source becomes the integration id and the connector action becomes the
        /// action id.
        /// </summary>
        public IntegrationSearchField Convert(ConnectorSearchField field, IntegrationSearchField model, ResolutionContext context)
        {
            model = model ?? new IntegrationSearchField();
            model.Id = field.FieldName;
            model.Name = field.DisplayName;
            model.Disabled = field.Disabled;
            model.Required = field.ValidationMandatory;
            model.IntegrationId = field.ConnectorSource;
            model.Integration = new IntegrationSearchConfiguration()
                                {
                                    Enabled = true,
                                    ActionId = field.ConnectorAction,
                                    Settings = context.Mapper.Map<SettingValue[]>(field.Settings),
                                    Display = new Models.SearchDisplay()
                                              {
                                                  RestrictShown = field.RestrictFields,
                                                  DefaultShown = field.DefaultShown
                                              }
                                };

            return model;
        }

        /// <summary>
        /// Integration must be non-null on the model or this throws. The stored field has no place
        /// for the other search display settings.
        /// </summary>
        public ConnectorSearchField Convert(IntegrationSearchField model, ConnectorSearchField field, ResolutionContext context)
        {
            field = field ?? new ConnectorSearchField();
            field.DisplayName = model.Name;
            field.FieldName = model.Id;
            field.Disabled = model.Disabled;
            field.ValidationMandatory = model.Required;
            field.ConnectorSource = model.IntegrationId;
            field.ConnectorAction = model.Integration.ActionId;
            field.Settings = context.Mapper.Map<SavedSetting[]>(model.Integration.Settings);
            field.RestrictFields = model.Integration.Display?.RestrictShown;
            field.DefaultShown = model.Integration.Display?.DefaultShown;

            return field;
        }
    }
}
