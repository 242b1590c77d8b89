/*
 * Defines the data shapes used by the upload pages. These are name/value metadata pairs, the main
 * upload form model with its metadata, restrictions and Vue field models, and a posted file name.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel.DataAnnotations;
using WelroMex.MVC.Pages.Upload.Models;
using WelroMex.Models.Shared;

namespace WelroMex.Models.FUA
{
    public class FUAMetaDataField
    {
        /// <summary>
        /// Pairs one metadata name with its value.
        /// </summary>
        public FUAMetaDataField(string name, string value)
        {
            Name = name;
            Value = value;
        }

        /// <summary>
        /// The parameterless constructor lets MVC model binding create an empty instance and fill
        /// the properties.
        /// </summary>
        public FUAMetaDataField()
        {
        }

        public string Name { get; set; }

        public string Value { get; set; }

        /// <summary>
        /// Builds one field per key, in the collection's key order. For a key posted twice, the
        /// indexer returns the values joined by commas, e.g. tag=a and tag=b give one field with
        /// Value "a,b". An empty collection yields an empty list.
        /// </summary>
        public static IEnumerable<FUAMetaDataField> ConvertToMetaDataFields(NameValueCollection collection)
        {

            List<FUAMetaDataField> fields = new List<FUAMetaDataField>();

            foreach (string key in collection)
            {
                fields.Add(new FUAMetaDataField(key, collection[key]));
            }
            return fields;
        }
    }

    public class MainUploadModel
    {
        [Required]
        public string Id { get; set; }

        [Required]
        public string Name { get; set; }

        [Required]
        public string Session { get; set; }

        /// <summary>
        /// This list holds ItemMetaDataField values, not the FUAMetaDataField type above.
        /// </summary>
        [Required]
        public IEnumerable<ItemMetaDataField> MetaDataFields { get; set; }

        public UploadRestrictionsModel Restrictions { get; set; }

        public IEnumerable<MVC.Forms.Fields.Vue.VueFieldModel> VueFields { get; set; }
    }

    public class FUAFileData
    {
        public FUAFileData(string filename)
        {
            FileName = filename;
        }

        /// <summary>
        /// The parameterless constructor is needed for model binding.
        /// </summary>
        public FUAFileData()
        {
        }

        [Required]
        public string FileName { get; set; }
    }
}
