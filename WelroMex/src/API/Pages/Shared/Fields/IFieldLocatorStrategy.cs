/*
 * Finds platform fields within a page, either one field by id, optionally typed as a Field
 * subtype, or all of the page's fields.
 */
using System.Collections.Generic;
using PriraTor.WebApps.Administration.Fields;

namespace WelroMex.API.Pages.Shared.Fields
{
    public interface IFieldLocatorStrategy
    {
        TField GetField<TField>(string pageId, string fieldId) where TField : Field;
        Field GetField(string pageId, string fieldId);
        IEnumerable<Field> GetFields(string pageId);
    }
}
