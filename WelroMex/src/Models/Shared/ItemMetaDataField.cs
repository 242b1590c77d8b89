using System.Collections.Generic;
using PriraTor.WebApps.Administration.Fields;
using WelroMex.MVC.Forms.Fields.Vue;

namespace WelroMex.Models.Shared
{
    /// <summary>
    /// A page field as an item shows it: the field's configuration together with the value the
    /// item holds for it. Grid fields carry their column definitions and one set of column fields
    /// per row; upload fields carry their files.
    /// </summary>
    public class ItemMetaDataField
    {
        public string FieldName { get; set; }

        public string DisplayName { get; set; }

        public FieldTypes FieldType { get; set; }

        /// <summary>
        /// The field's own value: the options of a lookup, the text of an html field.
        /// </summary>
        public string FieldValue { get; set; }

        /// <summary>
        /// The value the item holds; several values are joined by ";".
        /// </summary>
        public string SelectedValue { get; set; }

        public string DefaultValue { get; set; }

        public int DisplayOrder { get; set; }

        public bool CanEdit { get; set; }

        public bool Disabled { get; set; }

        public bool ShowInSummary { get; set; }

        public bool ValidationMandatory { get; set; }

        public string ValidationRegex { get; set; }

        public string ValidationRegexMessage { get; set; }

        public string HelpText { get; set; }

        public bool IsHtml { get; set; }

        public string ImageId { get; set; }

        public string IntegrationInstanceId { get; set; }

        public string ConnectorExistingValueId { get; set; }

        public string ConnectorExistingValueName { get; set; }

        public List<MoveFileLocation> Locations { get; set; }

        public int MinRows { get; set; }

        public int MaxRows { get; set; }

        public bool RemoveEmptyRows { get; set; }

        public List<ItemMetaDataField> Columns { get; set; }

        public ItemMetaDataField[][] GridRows { get; set; }

        public FileValidation FileValidation { get; set; }

        public UploadedFile[] Files { get; set; }

        public string UploadFileUrl { get; set; }

        public string DeleteUrl { get; set; }

        public string DownloadUrl { get; set; }

        /// <summary>
        /// The field as the browser-side form builder receives it; null for kinds it does not show.
        /// </summary>
        public VueFieldModel Vue { get; set; }
    }

    /// <summary>
    /// What an upload field accepts.
    /// </summary>
    public class FileValidation
    {
        public bool Multiple { get; set; }

        public string AllowedFileTypes { get; set; }

        public int MinFiles { get; set; }

        public int MaxFiles { get; set; }

        public int MaxFileSize { get; set; }
    }

    /// <summary>
    /// A file held by an upload field: its stored id and its original name.
    /// </summary>
    public class UploadedFile
    {
        public UploadedFile()
        {
        }

        public UploadedFile(string id, string name)
        {
            Id = id;
            Name = name;
        }

        public string Id { get; set; }

        public string Name { get; set; }

        public long Length { get; set; }
    }
}
