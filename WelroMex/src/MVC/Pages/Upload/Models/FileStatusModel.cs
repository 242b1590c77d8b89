/*
 * Property bag describing the status of one uploaded file. The lower-case property names reach any
 * serializer that uses names as written.
 */
namespace WelroMex.MVC.Pages.Upload.Models
{
    public class FileStatusModel
    {
        public string group { get; set; }
        public string name { get; set; }
        public string type { get; set; }
        public int size { get; set; }
        public string progress { get; set; }
        public string url { get; set; }
        public string thumbnailUrl { get; set; }
        public string deleteUrl { get; set; }
        public string deleteType { get; set; }
        public string error { get; set; }

        public FileStatusModel() { }

        /// <summary>
        /// Fills the name, size and the three URLs from the arguments, but fixes the rest: every
        /// instance built this way reports type image/png, progress "1.0" and deleteType GET, and
        /// leaves group and error null.
        /// </summary>
        public FileStatusModel(string fileName, int fileLength, string fullPath, string id, string downUrl, string delUrl, string thumbUrl)
        {
            name = fileName;
            type = "image/png";
            size = fileLength;
            progress = "1.0";
            url = downUrl;
            deleteUrl = delUrl;
            deleteType = "GET";
            thumbnailUrl = thumbUrl;
        }
    }
}
