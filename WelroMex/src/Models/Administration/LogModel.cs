/*
 * Describes one log file: name, download URL, file path and size as text.
 */
namespace WelroMex.Models.Administration
{
    public class LogModel
    {
        public string Name { get; set; }

        public string DownloadUrl { get; set; }

        public string FilePath { get; set; }

        public string Size { get; set; }
    }
}
