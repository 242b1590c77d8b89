/*
 * Editor model for a BCG page. The internal constructor copies search drop-down fields,
 * generated-by source, permissions, available fields and barcode settings from a stored page,
 * while the public constructor leaves everything at its defaults.
 */
using System.Collections.Generic;
using WelroMex.Models.Settings.AppPages;
using WelroMex.Models.Settings.Fields;
using WelroMex.Models.Shared.Fields;
using WelroMex.New_Core.Types;

namespace WelroMex.Models.Administration
{
    public class AdminBCGPageModel : FieldedPageEditorModelBase<BCGPage>
    {
        public AdminBCGPageModel()
        {
        }

        internal AdminBCGPageModel(BCGPage page)
        {
            SearchDropDownFields = page.SearchDropDownFields;
            GeneratedByField = page.GeneratedByField;
            Permissions = page.Permissions;
            AvailableFields = page.AvailableFields;
            BarcodeColumns = page.BarcodeColumns;
            // The page's BarcodeType lands in BarcodeFormat; OutputFormat is not copied here and
            // keeps its default value.
            BarcodeFormat = page.BarcodeType;
            BarcodeDpi = page.BarcodeDpi;
        }

        public List<SearchDropDownField> SearchDropDownFields { get; set; }

        public GeneratedBySources GeneratedByField { get; set; }

        public BCGOutputFormat OutputFormat { get; set; }

        public string BarcodeFormat { get; set; }

        public int BarcodeColumns { get; set; }

        public int BarcodeDpi { get; set; }
    }
}
