/*
 * Adds three settings to the fielded page editor model for DFAPage: a create-new-after-submission
 * flag, a session directory and output settings kept as JSON text.
 */
using static WelroMex.Helpers;
using WelroMex.Models.Settings.AppPages;
using WelroMex.Models.Settings.Fields;
using WelroMex.Models.Shared;
using WelroMex.Util;

namespace WelroMex.Models.Administration
{
    public class AdminDFAPageModel : FieldedPageEditorModelBase<DFAPage>
    {
        
        public bool CreateNewAfterSubmission { get; set; }
        public string SessionDirectory { get; set; }
        public string OutputSettingsJson { get; set; }
    }
}
