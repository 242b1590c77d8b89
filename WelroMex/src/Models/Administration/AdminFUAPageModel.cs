/*
 * Holds the FUA page editor settings: session and completed directories, optional limits on file
 * type, size and count, and whether output keeps the uploaded file name.
 */
using System.Web;
using WelroMex.Models.Settings.AppPages;

namespace WelroMex.Models.Administration
{
    public class AdminFUAPageModel : FieldedPageEditorModelBase<FUAPage>
    {
        public string SessionsDirectory { get; set; }

        public string CompletedDirectory { get; set; }

        public bool RestrictFileTypes { get; set; }

        public string RestrictFileTypesRegex { get; set; }

        public bool RestrictFileSize { get; set; }

        public long RestrictFileSizeAmount { get; set; }

        public bool RestrictFileCount { get; set; }

        public int RestrictFileCountAmount { get; set; }
        
        public bool KeepFileNameOnOutput { get; set; }
    }
}
