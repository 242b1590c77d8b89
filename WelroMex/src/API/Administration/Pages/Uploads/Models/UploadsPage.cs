/*
 * Describes an uploads page as exchanged with the administration endpoints. It adds user
 * permissions to the shared fielded-page data, plus settings for the audit log path, session and
 * completed directories, and limits on uploaded file type, size and count.
 */
using WelroMex.API.Administration.Pages.Shared.Models;

namespace WelroMex.API.Administration.Pages.Uploads.Models
{
    public class UploadsPage : FieldedPageBase
    {
        public Permissions Permissions { get; set; } = default!;
        
        public Settings Settings { get; set; } = default!;
    }

    public class Permissions
    {
        /// <summary>
        /// Starts as an empty array, so a page built without users has no entries rather than null.
        /// </summary>
        public WelroMex.API.Administration.Shared.Permissions.Models.Permission[] Users { get; set; } = System.Array.Empty<WelroMex.API.Administration.Shared.Permissions.Models.Permission>();
    }
    
    public class Settings
    {
        public string AuditLogFilePath { get; set; } = default!;
        public string CompletedDirectory { get; set; } = default!;
        public string SessionsDirectory { get; set; } = default!;
        public bool KeepFileNameOnOutput { get; set; }
        /// <summary>
        /// Each Restrict flag is paired with the limit value that follows it: a regex, a size or a
        /// count.
        /// </summary>
        public bool RestrictFileTypes { get; set; }
        public string RestrictFileTypesRegex { get; set; } = default!;
        public bool RestrictFileSize { get; set; }
        public long RestrictFileSizeAmount { get; set; }
        public bool RestrictFileCount { get; set; }
        public long RestrictFileCountAmount { get; set; }
    }
}
