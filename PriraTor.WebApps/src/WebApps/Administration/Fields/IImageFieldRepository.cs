using System;
using System.IO;

namespace PriraTor.WebApps.Administration.Fields
{
    /// <summary>
    /// Stores the images shown by image fields.
    /// </summary>
    public interface IImageFieldRepository
    {
        /// <summary>
        /// Makes an empty image of this MIME type and returns its id; write it with Open(id, true).
        /// </summary>
        Guid Create(string mime);

        Stream Open(Guid id, bool write);

        /// <summary>
        /// Null when there is no image with this id.
        /// </summary>
        ImageFieldDetails GetDetails(Guid id);
    }

    public class ImageFieldDetails
    {
        public Guid Id { get; set; }

        public string Mime { get; set; }
    }
}
