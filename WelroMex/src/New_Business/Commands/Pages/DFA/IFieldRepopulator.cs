/*
 * Populates a field from a metadata field definition and a metadata item value; since nothing is
 * returned, the change is applied to the field passed in.
 */
using PriraTor.WebApps.Core.Metadata;
using WelroMex.Models.Settings.Fields;
using WelroMex.Models.Shared;

namespace WelroMex.New_Business.Commands.Pages.DFA
{
    public interface IFieldRepopulator
    {
        void Populate(Field field, ItemMetaDataField metadataField, IMetaDataItem value);
    }
}
