using System;
using System.Collections.Generic;

namespace PriraTor.WebApps.Metadata
{
    /// <summary>
    /// One metadata value, identified by Id (usually the field name). Clone gives a deep copy.
    /// </summary>
    public interface IMetaDataItem : ICloneable
    {
        string Id { get; }

        string Name { get; }

        ICollection<IMetaDataItemAttribute> Attributes { get; }
    }
}
