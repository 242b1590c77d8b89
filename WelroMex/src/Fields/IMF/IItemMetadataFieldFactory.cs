/*
 * Builds an ItemMetaDataField from a source field of type TField, with an optional filter context
 * that defaults to null. TField is contravariant.
 */
using WelroMex.Models.Shared;
using PriraTor.WebApps.Util.Filter;

namespace WelroMex.Fields.IMF
{
    internal interface IItemMetadataFieldFactory<in TField>
    {
        ItemMetaDataField Create(TField field, IFilterContext filterContext = null);
    }
}
