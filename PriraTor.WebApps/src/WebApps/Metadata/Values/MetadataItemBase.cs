/*
 * Base for metadata values, holding the id, name and attributes. Each subclass implements Clone by
 * building a new instance of its own type and passing it through CloneBase, which copies the name
 * and attributes onto it.
 */
using System.Collections.Generic;
using System.Linq;

namespace PriraTor.WebApps.Metadata.Values
{
    /// <summary>
    /// Id, display name and attributes shared by the metadata value types.
    /// </summary>
    public abstract class MetadataItemBase : IMetaDataItem
    {
        protected MetadataItemBase(string id)
        {
            Id = id;
        }

        public string Id { get; }

        public string Name { get; set; }

        public ICollection<IMetaDataItemAttribute> Attributes { get; set; } = new List<IMetaDataItemAttribute>();

        public abstract object Clone();

        /// <summary>
        /// Copies name and attributes onto a clone.
        /// </summary>
        protected T CloneBase<T>(T clone) where T : MetadataItemBase
        {
            clone.Name = Name;
            // The attributes are rebuilt as new objects, so changing the clone's list leaves the
            // source untouched.
            clone.Attributes = CloneAttributes(Attributes);
            return clone;
        }

        /// <summary>
        /// A null attribute collection clones to an empty list, never null. GridMetadataItem and
        /// MultipleMetadataItem also use this for their rows and values.
        /// </summary>
        internal static ICollection<IMetaDataItemAttribute> CloneAttributes(IEnumerable<IMetaDataItemAttribute> attributes) =>
            (attributes ?? Enumerable.Empty<IMetaDataItemAttribute>())
            .Select(a => (IMetaDataItemAttribute) new MetaDataItemAttribute(a.Key, a.Value))
            .ToList();
    }
}
