/*
 * Settings for the BCG page type: its fields, search dropdown fields, output format and barcode
 * options. The constructor gives a new page an empty field list, a fixed set of offered field
 * types and preset barcode values.
 */
using System.Collections.Generic;
using WelroMex.Models.Administration;
using WelroMex.Models.Settings.Fields;
using WelroMex.Models.Shared;
using WelroMex.New_Core.Types;
using Newtonsoft.Json;

namespace WelroMex.Models.Settings.AppPages
{
    public class BCGPage : AppPage, IFieldedPage
    {
        /*search field dropdown boxes definition*/
        public List<SearchDropDownField> SearchDropDownFields { get; set; }
        public List<Field> Fields { get; set; }
        public GeneratedBySources GeneratedByField { get; set; }
        public IEnumerable<AvailableFieldModel> AvailableFields { get; }
        public BCGOutputFormat OutputFormat { get; set; }
        public string BarcodeType { get; set; }
        public int BarcodeColumns { get; set; }
        public int BarcodeDpi { get; set; }

        public BCGPage()
        {
            // Creates a PermissionModel only when Permissions is still null after the base
            // constructor, so any value set there is kept.
            this.Permissions = this.Permissions ?? new PermissionModel();
            this.Fields = new List<Field>();
            // Names of the field types this page offers; the property is get-only, so this list is
            // fixed once the constructor ends.
            AvailableFields = new AvailableFieldModel[]
            {
                new AvailableFieldModel("CustomField"),
                new AvailableFieldModel("LookupField"),
                new AvailableFieldModel("BrowseField"),
                new AvailableFieldModel("ConnectorSearchField"),
                new AvailableFieldModel("ConnectorLookupField")
            };
            PageType = PageType.BCG;

            // Default barcode settings are Pdf417, 7 columns and 96 dpi; SearchDropDownFields is
            // not set here and stays null.
            BarcodeType = "Pdf417";
            BarcodeColumns = 7;
            BarcodeDpi = 96;
        }
    }
}
