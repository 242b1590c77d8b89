using System.Collections.Generic;
using PriraTor.WebApps.Administration.Fields;

namespace PriraTor.WebApps.Administration.Pages.Upload
{
    /// <summary>
    /// An upload page: the fields filled in with each upload and the limits on the files.
    /// </summary>
    public interface IUploadPage : IPage
    {
        IEnumerable<Field> Fields { get; }

        /// <summary>
        /// Null when uploads are not limited.
        /// </summary>
        UploadRestrictions Restrictions { get; }
    }

    public class UploadRestrictions
    {
        /// <summary>
        /// Largest file in bytes; null for any size.
        /// </summary>
        public long? Length { get; set; }

        /// <summary>
        /// Pattern the file names must match; null for any type.
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// Most files in one upload; null for any number.
        /// </summary>
        public int? Count { get; set; }
    }
}
