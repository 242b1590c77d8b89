/*
 * Thumbnail of type "mime" that exposes only the MIME type taken from the shared-layer thumbnail
 * of the same name.
 */
using WelroMex.Shared.Thumbnail;

namespace WelroMex.API.Shared.Files.Models
{
    public class MimeThumbnail : Thumbnail
    {
        internal MimeThumbnail(WelroMex.Shared.Thumbnail.MimeThumbnail thumbnail)
        {
            MimeType = thumbnail.MimeType;
        }

        public override string Type => "mime";
        public string MimeType { get; }
    }
}
