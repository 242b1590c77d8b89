// Stand-in for the MimeTypeMap.List package (not served): the MIME types of a file extension, looked up
// in the framework's own map (System.Web.MimeMapping).
using System.Collections.Generic;

namespace MimeTypeMap.List
{
    public static class MimeTypeMap
    {
        /// <summary>
        /// The MIME types of the extension (".pdf" or "pdf"); none for no extension. Extensions the
        /// map does not know give "application/octet-stream".
        /// </summary>
        public static List<string> GetMimeType(string extension)
        {
            if (string.IsNullOrWhiteSpace(extension))
            {
                return new List<string>();
            }

            var name = "file" + (extension.StartsWith(".") ? extension : "." + extension);
            return new List<string> {System.Web.MimeMapping.GetMimeMapping(name)};
        }
    }
}
