using System.Collections.Generic;
using PriraTor.WebApps.Administration.Fields;

namespace PriraTor.WebApps.Administration.Pages.Upload
{
    /// <summary>
    /// An upload page: the fields filled in with each upload.
    /// </summary>
    public interface IUploadPage : IPage
    {
        IEnumerable<Field> Fields { get; }
    }
}
