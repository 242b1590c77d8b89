/*
 * One value of a multi-valued metadata item, with its string value and a collection of attributes.
 */
using System.Collections.Generic;
using PriraTor.WebApps.Core.Metadata;

namespace WelroMex.New_Business.Metadata.Values
{
    public interface IMultipleMetadataItemValue
    {
        string Value { get; }

        ICollection<IMetaDataItemAttribute> Attributes { get; }
    }
}
