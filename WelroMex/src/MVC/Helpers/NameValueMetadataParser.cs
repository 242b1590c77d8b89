/*
 * Copies each key of a name/value collection into a metadata collection as one item.
 */
using System.Collections.Specialized;
using PriraTor.WebApps.Metadata;
using PriraTor.WebApps.Metadata.Values;

namespace WelroMex.MVC.Helpers
{
    public class NameValueMetadataParser
    {
        public static IMetadataCollection Parse(NameValueCollection values)
        {
            var metadata = new MetadataCollection(null);

            foreach (string key in values)
            {
                // For a key posted more than once, the indexer returns all its values joined with
                // commas, so each key gives one item.
                metadata.Add(new SingleMetadataItem(key, values[key]));
            }

            return metadata;
        }
    }
}
