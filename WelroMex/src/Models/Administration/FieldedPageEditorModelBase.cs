/*
 * Base editor model for pages with fields, adding a sequence of available fields and a sequence of
 * field models to the page editor base.
 */
using System.Collections.Generic;
using WelroMex.Models.Settings.AppPages;
using WelroMex.Models.Shared.Fields;


namespace WelroMex.Models.Administration
{
    public class FieldedPageEditorModelBase<T> : PageEditorModelBase<T>
        where T: class, IFieldedPage
    {
        public IEnumerable<AvailableFieldModel> AvailableFields { get; set; }

        public IEnumerable<FieldModel> Fields { get; set; }
    }
}
