using System.Collections.Generic;
using PriraTor.WebApps.Administration.Fields;
using PriraTor.WebApps.Administration.Infrastructure.Models.Pages;

namespace PriraTor.WebApps.Administration.Infrastructure.Pages
{
    /// <summary>
    /// A stored page that holds a list of fields.
    /// </summary>
    public interface IFieldedPage : IAppPage
    {
        List<Field> Fields { get; set; }
    }
}
