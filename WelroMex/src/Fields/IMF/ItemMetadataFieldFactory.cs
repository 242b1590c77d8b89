/*
 * Builds the item metadata field a screen shows from a configured page field. Shared settings are
 * copied first, then a switch on the field's concrete type sets its field type, edit rights and
 * type-specific settings. Defaults and user info values go through process, which fills their
 * placeholders synchronously when a filter context is given and otherwise leaves them as written.
 * Grid fields call Create again for each column with the same context.
 */
using System.Linq;
using PriraTor.WebApps.Administration.Fields;
using PriraTor.WebApps.Administration.Fields.Integration;
using PriraTor.WebApps.Util.Filter;
using PriraTor.WebApps.Util.Filter.Runtime;
using WelroMex.Models.Shared;
using WelroMex.MVC.Forms.Fields.Vue;

namespace WelroMex.Fields.IMF
{
    /// <summary>
    /// Turns a configured page field into the item metadata field that screens show, with no item
    /// value yet: defaults are filled through the filter context, and the field's browser-side model
    /// is attached. Grid columns become column fields; a page separator gives null.
    /// </summary>
    public class ItemMetadataFieldFactory : IItemMetadataFieldFactory<Field>
    {
        /// <summary>
        /// Produces the browser-side model stored in Vue for every field, including grid columns,
        /// since they pass through Create as well.
        /// </summary>
        private readonly VueHelper _vueHelper;

        public ItemMetadataFieldFactory(VueHelper vueHelper)
        {
            _vueHelper = vueHelper;
        }

        /// <summary>
        /// With a null filterContext, defaults keep their raw placeholder text and user info fields
        /// get a null value rather than an unfilled placeholder.
        /// </summary>
        public ItemMetaDataField Create(Field field, IFilterContext filterContext = null)
        {
            // A separator yields no field at all, so any caller must skip null results, as the
            // grid column branch below does.
            if (field is PageSeperator)
            {
                return null;
            }

            // CanEdit starts true and most branches overwrite it from the field's own read-only
            // flag; a field type the switch does not match keeps CanEdit true and the default
            // FieldType.
            var imf = new ItemMetaDataField
            {
                FieldName = field.FieldName,
                DisplayName = field.DisplayName,
                DisplayOrder = field.DisplayOrder,
                ShowInSummary = field.ShowInSummary,
                ValidationMandatory = field.ValidationMandatory,
                ValidationRegex = field.ValidationRegex,
                ValidationRegexMessage = field.ValidationRegexMessage,
                Disabled = field.Disabled,
                CanEdit = true,
                Vue = _vueHelper.For(field)
            };

            // The first matching case wins, so a type derived from one listed earlier would take
            // the earlier branch.
            switch (field)
            {
                case CustomField custom:
                    imf.FieldType = custom.FieldType;
                    imf.FieldValue = custom.FieldValue;
                    // The default is resolved once and also becomes SelectedValue, so a new item
                    // opens with it already chosen.
                    imf.DefaultValue = process(custom.DefaultValue, filterContext);
                    imf.SelectedValue = imf.DefaultValue;
                    imf.CanEdit = !custom.ReadOnly;
                    break;
                case ExistingField existing:
                    imf.FieldType = FieldTypes.TextBox;
                    imf.CanEdit = !existing.ReadOnly;
                    break;
                case LookupField lookup:
                    // Lookup styles map to list editors; a style lookupType does not know falls
                    // back to a text box.
                    imf.FieldType = lookupType(lookup.FieldType);
                    imf.CanEdit = !lookup.ReadOnly;
                    break;
                case GridField grid:
                    imf.FieldType = FieldTypes.GridView;
                    imf.CanEdit = !grid.Readonly;
                    imf.MinRows = grid.MinRows;
                    imf.MaxRows = grid.MaxRows;
                    imf.RemoveEmptyRows = grid.RemoveEmptyRows;
                    // Each column is built with the same filter context, so column defaults are
                    // filled too; separators among the columns come back null and are removed.
                    imf.Columns = grid.Columns.Select(c => Create(c, filterContext)).Where(c => c != null).ToList();
                    break;
                case UploadField upload:
                    imf.FieldType = FieldTypes.Upload;
                    imf.HelpText = upload.HelpText;
                    imf.FileValidation = new FileValidation
                    {
                        Multiple = upload.Multiple,
                        AllowedFileTypes = upload.AllowedFileTypes,
                        MinFiles = upload.MinFiles,
                        MaxFiles = upload.MaxFiles,
                        MaxFileSize = upload.MaxFileSize
                    };
                    break;
                case MoveFileToField moveFileTo:
                    imf.FieldType = FieldTypes.MoveFileTo;
                    // The mandatory flag copied above is overridden here, so a move-to field is
                    // never required whatever its configuration says.
                    imf.ValidationMandatory = false;
                    imf.Locations = moveFileTo.Locations;
                    break;
                case PaymentField _:
                    imf.FieldType = FieldTypes.Payment;
                    break;
                case HtmlField html:
                    imf.FieldType = FieldTypes.ReadOnly;
                    imf.CanEdit = false;
                    imf.FieldValue = html.Value;
                    imf.IsHtml = html.IsHtml;
                    break;
                case ImageField image:
                    imf.FieldType = FieldTypes.ReadOnly;
                    imf.CanEdit = false;
                    // As with move-to fields, an image field is never mandatory and never
                    // editable.
                    imf.ValidationMandatory = false;
                    imf.ImageId = image.ImageId;
                    break;
                case UserInfoField userInfo:
                    imf.FieldType = FieldTypes.ReadOnly;
                    imf.CanEdit = false;
                    // The info type is wrapped into a placeholder on the user member and then
                    // filled; for example an info type of Email becomes {{UserMember["Email"]}}
                    // with the member name inserted, and process resolves that against the
                    // context.
                    imf.FieldValue = filterContext == null ? null : process("{{" + FilterContextBuilderExtensions.UserMember + "[\"" + userInfo.InfoType + "\"]}}", filterContext);
                    break;
                case SignatureField signature:
                    imf.FieldType = FieldTypes.Signature;
                    // Signature and connector lookup fields take the required flag from their own
                    // Required setting, replacing the copied ValidationMandatory.
                    imf.ValidationMandatory = signature.Required;
                    imf.HelpText = signature.HelpText;
                    break;
                case ConnectorLookupField connectorLookup:
                    imf.FieldType = FieldTypes.DynamicConnector;
                    imf.ValidationMandatory = connectorLookup.Required;
                    imf.IntegrationInstanceId = connectorLookup.ConnectorSource;
                    break;
                case IntegrationField integration:
                    imf.FieldType = FieldTypes.Connector;
                    imf.IntegrationInstanceId = integration.ConnectorSource;
                    break;
                case IntegrationFindField find:
                    // Integration and find fields both show as Connector and differ only in which
                    // property supplies the instance id.
                    imf.FieldType = FieldTypes.Connector;
                    imf.IntegrationInstanceId = find.IntegrationId;
                    break;
            }

            return imf;
        }

        private static FieldTypes lookupType(LookupField.LookupType type)
        {
            switch (type)
            {
                case LookupField.LookupType.DropDown:
                    return FieldTypes.DropDown;
                case LookupField.LookupType.RadioButton:
                    return FieldTypes.Radio;
                case LookupField.LookupType.CheckBox:
                    return FieldTypes.Checkbox;
                case LookupField.LookupType.MultipleSelect:
                    return FieldTypes.MultiSelect;
                default:
                    return FieldTypes.TextBox;
            }
        }

        /// <summary>
        /// Fills the placeholders of a configured value; without a filter context the value stays
        /// as it is.
        /// </summary>
        private static string process(string value, IFilterContext filterContext) =>
            filterContext == null || !FilterHelper.ContainsFilters(value)
                ? value
                : new FilterHelper(filterContext).Process(value).GetAwaiter().GetResult();
    }
}
