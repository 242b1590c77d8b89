/*
 * Turns configured field definitions plus stored metadata into item metadata field models. For
 * each field the injected factory creates a fresh model. The metadata item with the same id is
 * upgraded by MetadataUpgrader and copied onto the model according to its field type, and any Vue
 * data is then synced from the model. Grid fields recurse, with each stored row becoming an array
 * of column models built through the single-field Translate. Metadata of the wrong shape is logged
 * at debug level and skipped rather than failing.
 */
using System.Collections.Generic;
using System.Linq;
using PriraTor.WebApps.Administration.Fields;
using PriraTor.WebApps.Metadata;
using PriraTor.WebApps.Metadata.Values;
using PriraTor.WebApps.Util.Filter;
using WelroMex.Fields.IMF;
using WelroMex.Models.Shared;
using WelroMex.MVC.Forms.Fields.Vue;
using Quartz.Util;
using Serilog;

namespace WelroMex.MVC.Shared.Fields
{
    /// <summary>
    /// Translate field/metadata combinations to imf
    /// </summary>
    internal class MetadataToFieldMapper : IMetadataToFieldMapper
    {
        private readonly ItemMetadataFieldFactory _imfFactory;
        private readonly ILogger _logger = Log.ForContext<MetadataToFieldMapper>();
        private readonly MetadataUpgrader _metadataUpgrader = new MetadataUpgrader();


        public MetadataToFieldMapper(ItemMetadataFieldFactory imfFactory, VueHelper vueHelper)
        {
            _imfFactory = imfFactory;
        }

        #region IMetadataToFieldMapper

        /// <summary>
        /// Translate field and metadata to IMF collection
        /// </summary>
        /// <param name="fields">fields to translate</param>
        /// <param name="filter">A process context for server-side filtering (can be null)</param>
        /// <param name="metadata">server request details - the originating site or service must be present</param>
        /// <returns>a new metadata collection matching field collection by fieldname</returns>
        public IEnumerable<ItemMetaDataField> Translate(IEnumerable<Field> fields, IFilterContext filter, IReadOnlyMetadataCollection metadata = null)
        {
            // The Select is lazy, so models are built only when the result is enumerated, and
            // built again on each enumeration. A field with no matching metadata item gets a
            // default model.
            return fields.Select(f => Translate(f, filter, getMetadataForField(metadata, f), metadata));
        }

        /// <summary>
        ///     map field definition and document metadata to a IMF model
        /// </summary>
        /// <param name="field">field to translate</param>
        /// <param name="filter">A process context for server-side filtering (can be null)</param>
        /// <param name="metadata">metadata to apply to field definition. can be null</param>
        /// <param name="metadataCollection">metadata for whole collection</param>
        /// <returns>the field definition provided with any relevant metadata applied</returns>
        /// <example>
        ///     <code>
        /// var ctx = processContext.AsFilterContext();
        /// var md = new MetadataCollection( new [] { new SingleMetadataItem("bank", "prirator")});
        /// 
        /// var field = new SelectField{FieldName = "bank"};
        /// 
        /// var item = Translate(field, ctx, md);
        /// 
        /// Assert.AreEqual("prirator",item.SelectedValue);
        /// </code>
        /// </example>
        public ItemMetaDataField Translate(Field field, IFilterContext filter, IMetaDataItem metadata = null, IReadOnlyMetadataCollection metadataCollection = null)
        {
            // The filter is handed to the factory and, for grid fields, on to each row's columns.
            var imf = _imfFactory.Create(field, filter);

            _logger.Debug("Created IMF for field {fieldId}", imf.FieldName);

            // Without metadata the model keeps the defaults the factory gave it.
            if (metadata != null)
            {
                // apply to local IMF
                applyMetadata(upgrade(metadata), imf, field, filter);

                _logger.Debug("Applied existing metadata for field {fieldId}", imf.FieldName);
            }
            
            // Runs after metadata is applied, so the Vue data is derived from the model once the
            // selected value, rows or files have been copied onto it.
            if (imf.Vue != null)
            {
                VueHelper.ApplyMetadata(imf.Vue, imf);

                _logger.Debug("Mapped Vue data for field {fieldId}", imf.FieldName);
            }
            
            return imf;
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Returns the first item whose Id equals the field name, or null when the collection is
        /// null or has no match. Later items with the same id are ignored.
        /// </summary>
        private static IMetaDataItem getMetadataForField(IReadOnlyMetadataCollection metadata, Field field)
        {
            if (metadata is null)
            {
                return null;
            }

            return metadata
                .FirstOrDefault(m => m.Id == field.FieldName);
        }

        /// <summary>
        /// The upgrader builds a new item for grid and multiple shapes and returns the same item
        /// for every other type.
        /// </summary>
        private IMetaDataItem upgrade(IMetaDataItem metadata)
        {
            // apply updates out-of-place
            return metadata is null ? null : _metadataUpgrader.Upgrade(metadata);
        }

        /// <summary>
        /// Chooses how to read the metadata by the model's field type; an unlisted type leaves the
        /// model unchanged.
        /// </summary>
        private void applyMetadata(IMetaDataItem metadata, ItemMetaDataField imf, Field field, IFilterContext filter = null)
        {
            // pull strong type to use
            switch (imf.FieldType)
            {
                case FieldTypes.TextBox:
                case FieldTypes.DropDown:
                case FieldTypes.Radio:
                case FieldTypes.Date:
                case FieldTypes.ReadOnly:
                case FieldTypes.TextArea:
                case FieldTypes.TimePicker:
                case FieldTypes.Rating:
                case FieldTypes.Alert:
                case FieldTypes.Number:
                {
                    // Single-valued field types expect one SingleMetadataItem; any other shape is
                    // logged and ignored.
                    if (!(metadata is SingleMetadataItem item))
                    {
                        typeGuardMessage<SingleMetadataItem>(imf, field);

                        break;
                    }

                    // A blank or whitespace value keeps the factory's default selection instead of
                    // overwriting it with an empty string.
                    if (item.Value.IsNullOrWhiteSpace())
                    {
                        break;
                    }

                    imf.SelectedValue = item.Value;
                }
                    break;

                case FieldTypes.MultiSelect:
                case FieldTypes.Checkbox:
                {
                    if (!(metadata is CollectionMetadataItem collection))
                    {
                        typeGuardMessage<CollectionMetadataItem>(imf, field);

                        break;
                    }

                    // Multi-valued selections are flattened to a semicolon-separated string, so
                    // values red and blue give red;blue. Entries that are not single items are
                    // skipped.
                    imf.SelectedValue = string.Join(";",
                        collection.OfType<SingleMetadataItem>().Select(v => v.Value));
                }
                    break;

                case FieldTypes.GridView:
                {
                    if (!(metadata is CollectionMetadataItem collection))
                    {
                        typeGuardMessage<CollectionMetadataItem>(imf, field);

                        break;
                    }

                    // Rows can only be mapped against a grid's column definitions, so a GridView
                    // model on any other field type throws.
                    if (!(field is GridField gridField))
                    {
                        throw new System.ArgumentException(nameof(metadata));
                    }

                    // Only ObjectMetadataItem entries count as rows. Each becomes an array with
                    // one model per grid column, in column order.
                    imf.GridRows = collection.OfType<ObjectMetadataItem>()
                        .Select(r => mapRow(gridField, r, filter).ToArray()).ToArray();
                }
                    break;

                case FieldTypes.Upload:
                {
                    if (!(metadata is CollectionMetadataItem collection))
                    {
                        typeGuardMessage<CollectionMetadataItem>(imf, field);

                        break;
                    }

                    // Each value becomes an uploaded file, named from its filename attribute when
                    // present and null otherwise.
                    var files = collection.OfType<SingleMetadataItem>().Select(v =>
                    {
                        var filename = v.Attributes.FirstOrDefault(attribute => attribute.Key == "filename");

                        return new UploadedFile(v.Value, filename?.Value);
                    });

                    imf.Files = files.ToArray();
                }

                    break;

                case FieldTypes.Connector:
                case FieldTypes.DynamicConnector:
                {
                    if (!(metadata is SingleMetadataItem item))
                    {
                        typeGuardMessage<SingleMetadataItem>(imf, field);

                        break;
                    }

                    imf.ConnectorExistingValueId = item.Value;
                    // The display attribute gives the shown name. When attributes are null or have
                    // no display entry, the id is used, so a value of 42 alone shows as 42.
                    imf.ConnectorExistingValueName = item.Attributes
                        ?.FirstOrDefault(f => f.Key == "display")
                        ?.Value ?? imf.ConnectorExistingValueId;
                }

                    break;

                default:
                    break;
            }
        }


        /// <summary>
        /// Only logs; the caller then breaks out of its case, so the model keeps its defaults.
        /// </summary>
        private void typeGuardMessage<TExpected>(ItemMetaDataField imf, Field field)
        {
            _logger.Debug("field {fieldName} does not have appropriate metadata type. Found type {metadataType}, but expected {expectedType}",
                field.FieldName, imf.GetType(), typeof(TExpected));
        }


        /// <summary>
        /// Lazily yields one model per column. The column's metadata is looked up by the name of a
        /// model built for that column. SingleOrDefault throws if a row holds two items with that
        /// id, and a missing item gives null and a default column model.
        /// </summary>
        private IEnumerable<ItemMetaDataField> mapRow(GridField field, ObjectMetadataItem rowMetadata, IFilterContext filter)
        {
            var columns = field.Columns;

            foreach (var c in columns)
            {
                var imf = _imfFactory.Create(c, null);

                var m = rowMetadata.SingleOrDefault(r => r.Id == imf.FieldName);

                yield return Translate(c, filter, m);
            }
        }

        #endregion
    }
}
