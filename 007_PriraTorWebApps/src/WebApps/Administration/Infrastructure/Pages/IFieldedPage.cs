using System.Collections.Generic;
using PriraTor.WebApps.Administration.Fields;

namespace PriraTor.WebApps.Administration.Infrastructure.Pages
{
    /// <summary>
    /// A stored page that holds a list of fields.
    /// </summary>
    public interface IFieldedPage
    {
        List<Field> Fields { get; set; }
    }
}
