/*
 * Mutable bundle info holding just the id, which can be set after creation.
 */
using PriraTor.WebApps.Bundle;

namespace PriraTor.WebApps.FileManagement.Bundle
{
    public class BundleInfo : IBundleInfo
    {
        public string Id { get; set; }
    }
}
