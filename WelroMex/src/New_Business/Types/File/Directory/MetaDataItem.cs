/*
 * Abstract base for metadata items. Subclasses supply Id, Name and Clone, and the base provides an
 * attribute collection that starts empty.
 */
using System.Collections.Generic;
using PriraTor.WebApps.Metadata;

namespace WelroMex.New_Business.Types.File.Directory
{
    public abstract class MetaDataItem : IMetaDataItem
    {
        public abstract string Id { get; internal set; }
        public abstract string Name { get; internal set; }
        public abstract object Clone();

        /// <summary>
        /// Starts as an empty list, so Attributes is not null unless a subclass replaces it.
        /// </summary>
        public ICollection<IMetaDataItemAttribute> Attributes { get; protected set; } =
            new List<IMetaDataItemAttribute>();
    }
}
