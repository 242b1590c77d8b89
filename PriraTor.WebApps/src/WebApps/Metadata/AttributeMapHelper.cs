using System.Collections.Generic;

namespace PriraTor.WebApps.Metadata
{
    public static class AttributeMapHelper
    {
        /// <summary>
        /// Copies every attribute of source into target. A null source copies nothing.
        /// </summary>
        public static void MapAttributes(IEnumerable<IMetaDataItemAttribute> source, ICollection<IMetaDataItemAttribute> target)
        {
            if (source == null)
            {
                return;
            }

            foreach (var attribute in source)
            {
                target.Add(new MetaDataItemAttribute(attribute.Key, attribute.Value));
            }
        }
    }
}
