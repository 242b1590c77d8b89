/*
 * A file upload field whose limits, multiple-file flag and allowed types are copied into a
 * FileValidation object on the item metadata.
 */
using System.Web;

namespace WelroMex.Models.Settings.Fields
{
    public class UploadField : Field
    {
        public string HelpText { get; set; }
        public bool Multiple { get; set; }
        public string AllowedFileTypes { get; set; }

        public int MinFiles { get; set; }

        public int MaxFiles { get; set; }

        public int MaxFileSize { get; set; }
        public UploadField()
        {
            // Multiple files are allowed by default, with an empty allowed-types string and all
            // three numeric limits at 0.
            Multiple = true;
            AllowedFileTypes = string.Empty;
            MinFiles = 0;
            MaxFiles = 0;
            MaxFileSize = 0;
        }
        /// <summary>
        /// Converts this field to an ItemMetaDataField to be saved as part of the item
        /// </summary>
        /// <returns>an ItemMetaDataField</returns>
        public override Shared.ItemMetaDataField ToItemMetaDataField()
        {
            // The metadata is never editable or mandatory, whatever the inherited settings hold,
            // and validation regex values are not passed on; the file rules travel only in
            // FileValidation, so MaxFiles 5 arrives as FileValidation.MaxFiles 5.
            var imdf = new Shared.ItemMetaDataField
            {
                DisplayName = this.DisplayName,
                FieldName = this.FieldName,
                CanEdit = false,
                FieldType = global::WelroMex.Helpers.FieldTypes.Upload,
                DisplayOrder = this.DisplayOrder,
                ShowInSummary = this.ShowInSummary,
                ValidationMandatory = false,
                HelpText = this.HelpText,
                FileValidation = new Shared.FileValidation
                {
                    Multiple = this.Multiple,
                    AllowedFileTypes = this.AllowedFileTypes,
                    MaxFileSize = this.MaxFileSize,
                    MaxFiles = this.MaxFiles,
                    MinFiles = this.MinFiles
                }
            };

            return imdf;
        }
    }
}
