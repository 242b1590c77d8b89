/*
 * Turns a list of form field definitions into view models that are serialized with DataContract
 * names for a Vue front end. AddFieldsToDictionary maps each field to a model through
 * GenerateModelForField and drops field types it does not handle. If metadata is given, it then
 * copies a stored value id and display name into each model's ExistingValue. Each model copies its
 * settings from its source field in the constructor, so the models do not change after that except
 * for ExistingValue.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using WelroMex.Controllers;
using WelroMex.Models;
using WelroMex.Models.Settings.Fields;
using WelroMex.Models.Shared;

namespace WelroMex.Types.Helpers
{
    public class VueHelper
    {
        /// <summary>
        /// Returns only browse, search, lookup and find models, in the same order as the input
        /// fields. If metadata is null, each model keeps an empty ExistingValue whose Value and
        /// Display are null.
        /// </summary>
        public IEnumerable<VueFieldModel> AddFieldsToDictionary(List<Field> fields,List<ItemMetaDataField> metadata = null)
        {
            List<VueFieldModel> vueModel =
                fields.Select(GenerateModelForField)
                    .Where(m => m != null)
                    .ToList();

            if (metadata != null)
            {
                foreach (VueFieldModel model in vueModel)
                {
                    // Matches on the field name, because Id is set from Field.FieldName. If
                    // several metadata entries share a name, only the first one is used.
                    ItemMetaDataField metadataTemp = metadata.FirstOrDefault(m => m.FieldName == model.Id);

                    if (metadataTemp == null) continue;

                    // Each model type declares its own ExistingValue property with a different
                    // type, so each case sets it on its own. Models of any other type are left
                    // unchanged.
                    switch (model)
                    {
                        case VueBrowseFieldModel browseField:
                            browseField.ExistingValue.Value= metadataTemp.ConnectorExistingValueId;
                            browseField.ExistingValue.Display = metadataTemp.ConnectorExistingValueName;
                            break;
                        case VueSearchFieldModel search:
                            search.ExistingValue.Value= metadataTemp.ConnectorExistingValueId;
                            search.ExistingValue.Display = metadataTemp.ConnectorExistingValueName;
                            break;
                        case VueIntegrationFindFieldModel findEntity:
                            findEntity.ExistingValue.Value= metadataTemp.ConnectorExistingValueId;
                            findEntity.ExistingValue.Display = metadataTemp.ConnectorExistingValueName;
                            break;
                        case VueLookupFieldModel lookup:
                            lookup.ExistingValue.Value= metadataTemp.ConnectorExistingValueId;
                            lookup.ExistingValue.Display = metadataTemp.ConnectorExistingValueName;
                            break;
                    }
                }
            }

            return vueModel;
        }

        /// <summary>
        /// The first case that matches wins, so a field that fits more than one pattern gets the
        /// model of the earlier case. Any other field type gives null, which the caller filters
        /// out.
        /// </summary>
        private VueFieldModel GenerateModelForField(Field field)
        {
            switch (field)
            {
                case BrowseField browse:
                    return new VueBrowseFieldModel(browse);
                case ConnectorSearchField search:
                    return new VueSearchFieldModel(search);
                case LookupField lookup:
                    return new VueLookupFieldModel(lookup);
                case IntegrationFindFieldProxy findEntity:
                    return new VueIntegrationFindFieldModel(findEntity);
            }
            return null;
        }
    }

    /// <summary>
    /// Only members marked DataMember are serialized, and they use the given lower-case names.
    /// </summary>
    [DataContract]
    internal class VueSearchFieldModel : VueFieldModel
    {
        public override string Type { get; } = "search";
        [DataMember(Name = "existingValue")]
        public VueSearchExistingValueModel ExistingValue { get; private set; } =
            new VueSearchExistingValueModel();

        public VueSearchFieldModel(ConnectorSearchField field) : base(field)
        {
            // The restrict, default-shown, required and source settings are copied as they are
            // from the connector search field.
            RestrictedTo = field.RestrictFields;
            DefaultShown = field.DefaultShown;
            Required = field.Required;
            IntegrationId = field.ConnectorSource;
        }

        [DataMember(Name = "restrictedTo")]
        public IEnumerable<string> RestrictedTo { get; private set; }
        [DataMember(Name = "defaultShown")]
        public IEnumerable<string> DefaultShown { get; private set; }
        [DataMember(Name = "required")]
        public bool Required { get; private set; }
        [DataMember(Name = "integrationId")]
        public string IntegrationId { get; }
    }

    [DataContract]
    public abstract class VueFieldModel
    {
        protected VueFieldModel(Field field)
        {
            Id = field.FieldName;
            Name = field.DisplayName;
        }

        [DataMember(Name = "id")]
        public string Id { get; private set; }

        [DataMember(Name = "name")]
        public string Name { get; private set; }

        [DataMember(Name = "type")]
        public abstract string Type { get; }
    }

    [DataContract]
    internal class VueLookupFieldModel : VueFieldModel
    {
        [DataMember(Name = "existingValue")]
        public VueLookupExistingValueModel ExistingValue { get; private set; } =
            new VueLookupExistingValueModel();

        public override string Type { get; } = "lookup";

        /// <summary>
        /// Required comes from ValidationMandatory on the lookup field.
        /// </summary>
        public VueLookupFieldModel(LookupField field) : base(field)
        {
            Required = field.ValidationMandatory;
            // The placeholders found in the lookup query are joined with semicolons; for example,
            // placeholders a and b give "a;b", and no placeholders give an empty string.
            Placeholder = string.Join(";", WelroMex.Helpers.GetPlaceholdersInString(field.Query));
        }

        [DataMember(Name = "required")]
        public bool Required { get; private set; }

        [DataMember(Name = "placeholder")]
        public string Placeholder { get; private set; }
    }

    [DataContract]
    internal class VueIntegrationFindFieldModel : VueFieldModel
    {
        [DataMember(Name = "existingValue")]
        public VueBrowseExistingValueModel ExistingValue { get; private set; } =
            new VueBrowseExistingValueModel();

        /// <summary>
        /// Needs field.Wrapped to hold at least one item and at least one BrowseField, because both
        /// First calls throw InvalidOperationException otherwise.
        /// </summary>
        public VueIntegrationFindFieldModel(IntegrationFindFieldProxy field) : base(field)
        {
            // The restrict, required and source settings come from the first wrapped field, while
            // the default folder comes from the first wrapped BrowseField.
            IntegrationField integrationField = field.Wrapped.First();
            // An empty or null DefaultFolder becomes null, so the client gets null instead of "".
            DefaultNode = string.IsNullOrEmpty(field.Wrapped.OfType<BrowseField>().First().DefaultFolder) ? null : field.Wrapped.OfType<BrowseField>().First().DefaultFolder;
            RestrictedTo = integrationField.RestrictFields;
            DefaultShown = integrationField.DefaultShown;
            Required = integrationField.Required;
            IntegrationId = integrationField.ConnectorSource;
        }
        
        [DataMember(Name = "defaultNode")]
        public string DefaultNode { get; private set; }
        [DataMember(Name = "restrictedTo")]
        public IEnumerable<string> RestrictedTo { get; private set; }
        [DataMember(Name = "defaultShown")]
        public IEnumerable<string> DefaultShown { get; private set; }
        [DataMember(Name = "required")]
        public bool Required { get; private set; }
        [DataMember(Name = "integrationId")]
        public string IntegrationId { get; }
        /// <summary>
        /// Computed on each read instead of being stored, unlike the "type" values of the other
        /// models.
        /// </summary>
        public override string Type => "find";
    }

    [DataContract]
    internal sealed class VueBrowseFieldModel : VueFieldModel
    {
        [DataMember(Name = "existingValue")]
        public VueBrowseExistingValueModel ExistingValue { get; private set; } =
            new VueBrowseExistingValueModel();

        public override string Type { get; } = "browse";

        public VueBrowseFieldModel(BrowseField field) : base(field)
        {
            // An empty DefaultFolder "" becomes null, so the client never gets an empty string for
            // defaultNode.
            DefaultNode = string.IsNullOrEmpty(field.DefaultFolder) ? null : field.DefaultFolder;
            RestrictedTo = field.RestrictFields;
            DefaultShown = field.DefaultShown;
            Required = field.Required;
            IntegrationId = field.ConnectorSource;
        }

        [DataMember(Name = "defaultNode")]
        public string DefaultNode { get; private set; }
        [DataMember(Name = "restrictedTo")]
        public IEnumerable<string> RestrictedTo { get; private set; }
        [DataMember(Name = "defaultShown")]
        public IEnumerable<string> DefaultShown { get; private set; }
        [DataMember(Name = "required")]
        public bool Required { get; private set; }
        [DataMember(Name = "integrationId")]
        public string IntegrationId { get; }
    }

    /// <summary>
    /// AddFieldsToDictionary fills Value from ConnectorExistingValueId and Display from
    /// ConnectorExistingValueName. The browse and find models both use this type.
    /// </summary>
    [DataContract]
    internal class VueBrowseExistingValueModel
    {
        [DataMember(Name = "display")]
        public string Display { get; internal set; }
        [DataMember(Name = "value")]
        public string Value { get; internal set; }
    }

    /// <summary>
    /// Has the same shape as the browse value model and is used only by search models.
    /// </summary>
    [DataContract]
    internal class VueSearchExistingValueModel
    {
        [DataMember(Name = "display")]
        public string Display { get; internal set; }
        [DataMember(Name = "value")]
        public string Value { get; internal set; }
    }

    /// <summary>
    /// Has the same shape as the other value models and is used only by lookup models. Its setters
    /// are internal, so only code in this assembly can fill it.
    /// </summary>
    [DataContract]
    internal class VueLookupExistingValueModel
    {
        [DataMember(Name = "display")]
        public string Display { get; internal set; }
        [DataMember(Name = "value")]
        public string Value { get; internal set; }
    }
}
