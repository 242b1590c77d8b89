/*
 * The editor-side model for an upload field. It converts to and from the settings UploadField,
 * from JSON and from posted form values. In the settings object, DisplayName maps to FieldName
 * here and FieldName maps to FieldId. ToDataObject reverses this, so a round trip keeps every
 * value.
 */
using System.Web;

namespace WelroMex.Models.Shared.Fields
{
    public class UploadFieldModel : FieldModel<Settings.Fields.UploadField>
    {
        public UploadFieldModel(Settings.Fields.UploadField uploadField)
        {
            FieldName = uploadField.DisplayName;
            FieldId = uploadField.FieldName;
            Multiple = uploadField.Multiple;
            AllowedFileTypes = uploadField.AllowedFileTypes;
            MaxFileSize = uploadField.MaxFileSize;
            MaxFiles = uploadField.MaxFiles;
            MinFiles = uploadField.MinFiles;
            HelpText = uploadField.HelpText;
        }

        /// <summary>
        /// Internal but marked for Json.NET, so FromJson and the editor wrapper can create an empty
        /// instance.
        /// </summary>
        [Newtonsoft.Json.JsonConstructor]
        internal UploadFieldModel() { }

        public override Settings.Fields.Field ToDataObject()
        {
            return new Settings.Fields.UploadField()
            {
                DisplayName = FieldName,
                FieldName = FieldId,
                Multiple = Multiple,
                AllowedFileTypes = AllowedFileTypes,
                MaxFileSize = MaxFileSize,
                MaxFiles = MaxFiles,
                MinFiles = MinFiles,
                HelpText = HelpText
            };
        }

        public static UploadFieldModel FromJson(Newtonsoft.Json.Linq.JToken token)
        {
            // Deserializes with a fresh default serializer that adds FieldModelConverter, so
            // nested field models in the token resolve through that converter.
            return token.ToObject<UploadFieldModel>(Newtonsoft.Json.JsonSerializer.CreateDefault(new Newtonsoft.Json.JsonSerializerSettings()
            {
                Converters = { new FieldModelConverter() }
            }));
        }

        public static UploadFieldModel FromForm(System.Collections.Specialized.NameValueCollection form)
        {
            // A missing or unparseable value, such as "on", leaves multiple false. "true" in any
            // letter case gives true.
            bool.TryParse(form["UploadField.Multiple"], out var multiple);

            return new UploadFieldModel
            {
                FieldId = form["UploadField.FieldId"],
                FieldName = form["UploadField.FieldName"],
                Multiple =  multiple,
                AllowedFileTypes = form["UploadField.AllowedFileTypes"],
                MaxFileSize = int.Parse(form["UploadField.MaxFileSize"]),
                MaxFiles = int.Parse(form["UploadField.MaxFiles"]),
                MinFiles = int.Parse(form["UploadField.MinFiles"]),
                HelpText = form["UploadField.HelpText"]
            };
        }

        public string HelpText { get; set; }
        public bool Multiple { get; set; }
        public string AllowedFileTypes { get; set; }
        public int MinFiles { get; set; }
        public int MaxFiles { get; set; }
        public int MaxFileSize { get; set; }
    }
}
