using System.Collections.Generic;

namespace PriraTor.WebApps.Core.Metadata
{
    /// <summary>
    /// One metadata value of the older page types, identified by Id (the field name).
    /// </summary>
    public interface IMetaDataItem
    {
        string Id { get; }

        string Name { get; }

        ICollection<IMetaDataItemAttribute> Attributes { get; }
    }
}
