/*
 * The file model returned by the upload handlers, describing one uploaded file.
 */
using Newtonsoft.Json;

namespace WelroMex.MVC.Pages.Upload.Requests
{
    public class UploadFile
    {
        public string Name { get; set; }
        public string DeleteType { get; set; }
        public string DeleteUrl { get; set; }
        public long Size { get; set; }
        public string ThumbnailUrl { get; set; }
        public string Type { get; set; }
        public string Url { get; set; }
        public string Error { get; set; }
        public string Group { get; set; }
        /// <summary>
        /// This is a public field rather than a property, and it defaults to "1.0" on every
        /// instance.
        /// </summary>
        public string Progress = "1.0";
    }
}
