using PriraTor.WebApps.Util;
using MimeTypeMap.List;
using System.IO;
using System.Linq;

namespace WelroMex.Shared.Thumbnail
{
    /// <summary>
    /// Pass back a response that this client should cache a filetype, based on the provided
    /// MIME Type. This is used to retrieve an icon that matches the file format (doc, xls, zip, etc)
    /// </summary>
    class MimeThumbnail : IThumbnail
    {
        /// <summary>
        /// Built only through FromType or FromFilename.
        /// </summary>
        private MimeThumbnail(string mimeType) { MimeType = mimeType; }
        public static MimeThumbnail FromType(string type)
        {
            return new MimeThumbnail(type);
        }
        public static MimeThumbnail FromFilename(string name)
        {
            // Blank names and names with no extension fall back to application/octet-stream.
            if (name.IsNullOrWhitespace() || !Path.HasExtension(name))
                return new MimeThumbnail("application/octet-stream");

            // Path.GetExtension keeps the leading dot, e.g. ".pdf". The first listed type wins; if
            // the lookup yields none, MimeType is null.
            return new MimeThumbnail(MimeTypeMap.List.MimeTypeMap.GetMimeType(Path.GetExtension(name)).FirstOrDefault());
        }
        public string MimeType { get; }
    }
}
