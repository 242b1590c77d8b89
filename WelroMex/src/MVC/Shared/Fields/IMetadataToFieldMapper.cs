/*
 * Translates platform fields into ItemMetaDataField models, either a whole sequence or a single
 * field. Each call takes an optional filter context and optional existing metadata, and the
 * single-field overload accepts both one metadata item and a read-only collection, all of which
 * default to null.
 */
using System.Collections.Generic;
using WelroMex.Models.Shared;
using PriraTor.WebApps.Metadata;
using PriraTor.WebApps.Administration.Fields;
using PriraTor.WebApps.Util.Filter;

namespace WelroMex.MVC.Shared.Fields
{
    public interface IMetadataToFieldMapper
    {
        IEnumerable<ItemMetaDataField> Translate(IEnumerable<Field> fields, IFilterContext filter = null,
            IReadOnlyMetadataCollection metadata = null);

        ItemMetaDataField Translate(Field field, IFilterContext filter = null, IMetaDataItem metadata = null,
            IReadOnlyMetadataCollection metadataCollection = null);
    }
}
