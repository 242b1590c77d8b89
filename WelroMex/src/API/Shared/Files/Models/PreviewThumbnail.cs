/*
 * Thumbnail of type "image" named by the item id as a string, with an optional fallback thumbnail.
 */
using System;

namespace WelroMex.API.Shared.Files.Models
{
    public class PreviewThumbnail : Thumbnail
    {
        public PreviewThumbnail(Guid itemId)
        {
            Id = itemId.ToString();
        }

        public string Id { get; }
        public override string Type => "image";
        public Thumbnail Fallback { get; set; }
    }
}
