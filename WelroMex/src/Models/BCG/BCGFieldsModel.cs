using System.Collections.Generic;
using WelroMex.Models.Shared;

namespace WelroMex.Models.BCG
{
    /// <summary>
    /// The form of a barcode coversheet page: its fields, the values passed in that belong to no
    /// field, who generates it and the barcode type.
    /// </summary>
    public class BCGFieldsModel
    {
        public string Name { get; set; }

        public string UrlName { get; set; }

        public string BarcodeType { get; set; }

        /// <summary>
        /// The user (or the user's e-mail address) recorded as generating the coversheet; null when
        /// the page records none.
        /// </summary>
        public string GeneratedBy { get; set; }

        public IEnumerable<ItemMetaDataField> Fields { get; set; }

        public IDictionary<string, string> AdditionalValues { get; set; }

        public IEnumerable<MVC.Forms.Fields.Vue.VueFieldModel> VueFields { get; set; }
    }
}
