/*
 * App page settings for the CBG page type: a list of supported barcode type names, and a get-only
 * field list that the constructor sets to empty.
 */
using System.Collections.Generic;
using System.Linq;
using WelroMex.Models.Administration;
using WelroMex.New_Core.Types;

namespace WelroMex.Models.Settings.AppPages
{
    public class CBGPage : AppPage
    {
        public List<string> SupportedBarcodeTypes { get; set; }
        public CBGPage()
        {
            AvailableFields = Enumerable.Empty<AvailableFieldModel>();
            SupportedBarcodeTypes = new List<string>();
            PageType = PageType.CBG;
        }
        
        /// <summary>
        /// Get-only and set to an empty sequence, so this page type offers no field types to the
        /// editor.
        /// </summary>
        public IEnumerable<AvailableFieldModel> AvailableFields { get; }
    }
}
