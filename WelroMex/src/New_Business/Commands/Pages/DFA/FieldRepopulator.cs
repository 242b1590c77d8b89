/*
 * Copies a stored metadata value back onto an ItemMetaDataField so a form can show its saved
 * answers again. Populate chooses the target property by FieldType and reads the value as a single
 * item, a list or grid rows. Grid rows go through MapRow, which maps each column and calls
 * Populate again for it.
 */
using WelroMex.New_Business.Metadata.Values;
using WelroMex.New_Business.Types.File.Directory;
using WelroMex.Models.Shared;
using WelroMex.Models.Settings.Fields;
using static WelroMex.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;

namespace WelroMex.New_Business.Commands.Pages.DFA
{
    internal class FieldRepopulator : IFieldRepopulator
    {
        public void Populate(Field field, ItemMetaDataField metadataField, PriraTor.WebApps.Core.Metadata.IMetaDataItem value)
        {
            // Field types with no case here fall through the switch and leave metadataField
            // unchanged.
            switch (metadataField.FieldType)
            {
                case FieldTypes.TextBox:
                case FieldTypes.DropDown:
                case FieldTypes.RadioButtons:
                case FieldTypes.TextArea:
                case FieldTypes.Date:
                    // If the value is null or of any other type, the null-conditional cast makes
                    // SelectedValue null.
                    metadataField.SelectedValue = (value as SingleMetadataItem)?.Value;
                    return;

                case FieldTypes.CheckBoxes:
                case FieldTypes.MultiSelect:
                    // Values are joined with semicolons, so items "a" and "b" give "a;b". A null
                    // or non-list value gives an empty string rather than null.
                    metadataField.SelectedValue = string.Join(";", (value as MultipleMetadataItem)?.Values.Select(v => v.Value) ?? new string[0]);
                    return;

                case FieldTypes.LookupTextBox:
                case FieldTypes.LookupDropDown:
                case FieldTypes.LookupRadioButtons:
                    metadataField.SelectedValue = (value as SingleMetadataItem)?.Value;
                    return;

                case FieldTypes.LookupCheckBoxes:
                case FieldTypes.LookupMultiSelect:
                    metadataField.SelectedValue = string.Join(";", (value as MultipleMetadataItem)?.Values.Select(v => v.Value) ?? new string[0]);
                    return;

                case FieldTypes.GridView:
                    var gridField = field as GridField ?? throw new ArgumentException(nameof(field));
                    var gridMetadata = value as GridMetadataItem;
                    // ToArray on each row forces the lazy MapRow sequence. Without grid metadata,
                    // GridRows becomes null.
                    metadataField.GridRows = gridMetadata?.Rows.Select(r => MapRow(gridField, r).ToArray())
                        .ToArray();
                    return;

                case FieldTypes.Upload:
                    metadataField.Files = (value as MultipleMetadataItem)?.Values.Select(v => new UploadedFile
                    {
                        Id = v.Value
                    }).ToArray();
                    return;

                case FieldTypes.Browse:
                case FieldTypes.ConnectorSearch:
                case FieldTypes.ConnectorLookupDropDown:
                    metadataField.ConnectorExistingValueId = (value as SingleMetadataItem)?.Value;
                    // The display name comes from the first DisplayName attribute. It falls back
                    // to the id when that attribute, or the whole attribute list, is absent.
                    metadataField.ConnectorExistingValueName = (value as SingleMetadataItem)?.Attributes?.FirstOrDefault(f => f.Key == "DisplayName")?.Value ?? metadataField.ConnectorExistingValueId;
                    return;
            }
        }

        private IEnumerable<ItemMetaDataField> MapRow(GridField field, IGridRowMetadataModel rowMetadata)
         {
            var columns = field.Columns;
            foreach (var col in columns)
            {
                var mappedGridColumn = col.ToItemMetaDataField();
                // SingleOrDefault throws if two row columns share an id. A missing column passes
                // null, so the field is left empty by the rules above.
                var model = rowMetadata.Columns.SingleOrDefault(r => r.Id == mappedGridColumn.FieldName);
                Populate(col, mappedGridColumn, model);

                yield return mappedGridColumn;
            }
         }
    }
}
