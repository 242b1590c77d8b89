using WelroMex.New_Business.Services;
using System.IO;

namespace WelroMex.New_Core.Interfaces.Services
{
    /// <summary>
    /// Represents a page physically scanned in external storage.
    /// </summary>
    public class ScannedPage
    {
        public ScannedPage() { }
        /// <summary>
        /// Physical location of the scanned page
        /// </summary>
        public FileInfo Location { get; internal set; }
        /// <summary>
        /// Unique identifier of page, within scan session.
        /// </summary>
        public string Id { get; internal set; }

        /// <summary>
        /// Computed size, based on location content
        /// </summary>
        public long Size => Location?.Length ?? -1;

        /// <summary>
        /// Optional Metadata accompanying scan
        /// </summary>
        public PageMetadata Metadata { get; internal set; }

        /// <summary>
        /// Location of the cached thumbnail image
        /// </summary>
        public FileInfo CachedThumbnail { get; internal set; }


        /// <summary>
        /// Deletes only the scanned file, not CachedThumbnail. Location must be set;
        /// FileInfo.Delete does nothing when the file is already gone.
        /// </summary>
        public void Remove()
        {
            Location.Delete();
        }
    }
}
