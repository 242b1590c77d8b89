using System.Collections.Generic;
using PriraTor.WebApps.Administration.Fields;

namespace PriraTor.WebApps.Administration.Pages.Forms
{
    /// <summary>
    /// A forms page: the fields a user fills in.
    /// </summary>
    public interface IFormsPage : IPage
    {
        IEnumerable<Field> Fields { get; }
    }
}
