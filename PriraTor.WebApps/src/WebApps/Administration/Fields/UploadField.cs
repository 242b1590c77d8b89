/*
 * Upload field settings: help text, multiple files, allowed types, file count limits and maximum
 * file size.
 */
namespace PriraTor.WebApps.Administration.Fields
{
    public class UploadField : Field
    {
        public string HelpText { get; set; }
        public bool Multiple { get; set; }
        public string AllowedFileTypes { get; set; }
        public int MinFiles { get; set; }
        public int MaxFiles { get; set; }
        public int MaxFileSize { get; set; }
    }
}
