/*
 * Converts an image field between its stored ImageField form and an editable model carrying only
 * the names and an ImageId. The model can also be built from a JSON token or from posted form keys
 * prefixed with "ImageField.". As in the other field models, the stored FieldName maps to FieldId
 * and DisplayName maps to FieldName.
 */
using System.Collections.Specialized;
using WelroMex.Models.Settings.Fields;
using WelroMex.Models.Shared.Fields;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WelroMex.Models.Shared.Fields
{
    public class ImageFieldModel : FieldModel<ImageField>
    {
        public ImageFieldModel(ImageField imageField)
        {
            FieldName = imageField.DisplayName;
            FieldId = imageField.FieldName;
            ImageId = imageField.ImageId;
        }

        public string ImageId { get; set; }

        /// <summary>
        /// JsonConstructor lets Json.NET use this non-public constructor in FromJson, while outside
        /// code must start from an ImageField or a form.
        /// </summary>
        [JsonConstructor]
        internal ImageFieldModel() { }

        public override Field ToDataObject()
        {
            return new ImageField
            {
                DisplayName = FieldName,
                FieldName = FieldId,
                ImageId = ImageId
            };
        }

        /// <summary>
        /// FieldModelConverter is registered on a serializer created for this single conversion.
        /// </summary>
        public static ImageFieldModel FromJson(JToken token)
        {
            return
                token.ToObject<ImageFieldModel>(
                    JsonSerializer.CreateDefault(new JsonSerializerSettings
                    {
                        Converters = { new FieldModelConverter() }
                    }));
        }

        /// <summary>
        /// A key absent from the form leaves its property null, since the NameValueCollection
        /// indexer returns null for missing names.
        /// </summary>
        public static ImageFieldModel FromForm(NameValueCollection form)
        {
            return new ImageFieldModel
            {
                FieldId = form["ImageField.FieldId"],
                FieldName = form["ImageField.FieldName"],
                ImageId = form["ImageField.ImageId"]
            };
        }
    }
}
