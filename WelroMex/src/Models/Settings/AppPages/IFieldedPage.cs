/*
 * Adds a settable list of configured fields and a read-only sequence of available fields to a
 * page.
 */
using System.Collections.Generic;
using WelroMex.Models.Administration;
using WelroMex.Models.Settings.Fields;

namespace WelroMex.Models.Settings.AppPages
{
    public interface IFieldedPage : IAppPage
    {
        List<Field> Fields { get; set; }
        IEnumerable<AvailableFieldModel> AvailableFields { get; }
    }
}
