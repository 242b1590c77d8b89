/*
 * Holds the stream a zip bundle import reads from; it keeps the stream without opening or
 * disposing it.
 */
using System.IO;
using PriraTor.WebApps.Bundle;

namespace WelroMex.Bundle.Archive
{
    public class ZipBundleImportConfiguration : IBundleImportConfiguration
    {
        public ZipBundleImportConfiguration(Stream input)
        {
            Input = input;
        }

        public Stream Input { get; }
    }
}
