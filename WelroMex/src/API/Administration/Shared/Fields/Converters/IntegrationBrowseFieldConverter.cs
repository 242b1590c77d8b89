/*
 * Converts between a stored browse field and the integration browse field model in both
 * directions, as an AutoMapper type converter. Each direction fills the destination it is given,
 * or a new one when that is null, and passes the settings array to the context mapper.
 */
using AutoMapper;
using PriraTor.WebApps.Administration.Fields.Integration;
using WelroMex.API.Administration.Integrations.Models;
using WelroMex.API.Administration.Shared.Fields.Models;

namespace WelroMex.API.Administration.Shared.Fields.Converters
{
    /// <summary>
    /// Maps integration browse fields to stored browse fields and back.
    /// </summary>
    public class IntegrationBrowseFieldConverter : ITypeConverter<BrowseField, IntegrationBrowseField>, ITypeConverter<IntegrationBrowseField, BrowseField>
    {
        /// <summary>
        /// The connector source becomes the integration id and the connector action becomes the
        /// action id.
        /// </summary>
        public IntegrationBrowseField Convert(BrowseField field, IntegrationBrowseField model, ResolutionContext context)
        {
            // Reusing a given destination keeps any of its properties that are not assigned below.
            model = model ?? new IntegrationBrowseField();
            model.Id = field.FieldName;
            model.Name = field.DisplayName;
            model.Disabled = field.Disabled;
            model.IntegrationId = field.ConnectorSource;
            // Integration is always replaced with a new configuration marked Enabled, so anything
            // already on the model's Integration is discarded.
            model.Integration = new IntegrationBrowseConfiguration()
                                {
                                    Enabled = true,
                                    ActionId = field.ConnectorAction,
                                    DefaultContainer = field.DefaultContainer,
                                    Settings = context.Mapper.Map<SettingValue[]>(field.Settings),
                                    Display = new Models.BrowseDisplay()
                                              {
                                                  RestrictShown = field.RestrictFields,
                                                  DefaultShown = field.DefaultShown
                                              }
                                };

            return model;
        }

        /// <summary>
        /// Integration must be non-null on the model or this throws.
        /// </summary>
        public BrowseField Convert(IntegrationBrowseField model, BrowseField field, ResolutionContext context)
        {
            field = field ?? new BrowseField();
            field.DisplayName = model.Name;
            field.FieldName = model.Id;
            field.Disabled = model.Disabled;
            field.ConnectorSource = model.IntegrationId;
            // The Enabled flag of the configuration has no stored counterpart and is not copied
            // back.
            field.ConnectorAction = model.Integration.ActionId;
            field.DefaultContainer = model.Integration.DefaultContainer;
            field.Settings = context.Mapper.Map<SavedSetting[]>(model.Integration.Settings);
            // When Display is null, both RestrictFields and DefaultShown are set to null rather
            // than left as they were.
            field.RestrictFields = model.Integration.Display?.RestrictShown;
            field.DefaultShown = model.Integration.Display?.DefaultShown;

            return field;
        }
    }
}
