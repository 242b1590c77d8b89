/*
 * Finds a page's fields through the page locator and picks one by field name. GetFields looks the
 * page up and passes it to getFields, which reads the field list from whichever supported page
 * kind it is. GetField then filters that list by type and name. A missing page or an unsupported
 * page kind gives null at every level.
 */
using System.Linq;
using System.Collections.Generic;
using PriraTor.WebApps.Administration.Fields;
using PriraTor.WebApps.Administration.Infrastructure.Pages;
using PriraTor.WebApps.Administration.Pages;
using PriraTor.WebApps.Administration.Pages.Barcode;
using PriraTor.WebApps.Administration.Pages.Forms;
using PriraTor.WebApps.Administration.Pages.Indexing;
using PriraTor.WebApps.Administration.Pages.Upload;

namespace WelroMex.API.Pages.Shared.Fields
{
    public class PageServiceFieldLocatorStrategy : IFieldLocatorStrategy
    {
        private readonly IPageLocator _pageLocator;

        public PageServiceFieldLocatorStrategy(IPageLocator pageLocator)
        {
            _pageLocator = pageLocator;
        }

        public TField GetField<TField>(string pageId, string fieldId) where TField : Field
        {
            var fields = GetFields(pageId);

            // Matches FieldName against fieldId, so the id must equal the field's name; if names
            // repeat the first match wins, and a null field list gives null.
            return fields?.OfType<TField>().FirstOrDefault(f => f.FieldName == fieldId);
        }

        private IEnumerable<Field> getFields(IPage page)
        {
            IEnumerable<Field> fields = null;

            switch (page)
            {
                case IFormsPage formsPage:
                    fields = formsPage.Fields;
                    break;
                case IIndexingPage indexingPage:
                    fields = indexingPage.Fields;
                    break;
                case IBarcodeCoversheetPage barcodePage:
                    fields = barcodePage.Fields;
                    break;
                case IUploadPage uploadPage:
                    fields = uploadPage.Fields;
                    break;
                // An unknown page still yields fields when the page it wraps has a field list.
                case UnknownPage unknownPage when unknownPage.Page is IFieldedPage fieldedPage:
                    fields = fieldedPage.Fields;
                    break;
            }

            // A page kind not matched above leaves fields null, so null is returned; otherwise the
            // list is wrapped in the decorator.
            return fields == null? null : new FindFieldConverterDecorator(fields);
        }

        public Field GetField(string pageId, string fieldId)
        {
            return GetField<Field>(pageId, fieldId);
        }

        public IEnumerable<Field> GetFields(string pageId)
        {
            var page = _pageLocator.GetPage(pageId);

            // Null when the locator finds no page for this id.
            return page != null ? getFields(page) : null;
        }
    }
}
