/*
 * Creates a new zip bundle on a stream or reads an existing one from it.
 */
using System.IO;

namespace WelroMex.New_Business.Types.Form.Bundle.Containers.Zip
{
    public interface IZipBundleFactory
    {
        ZipBundle CreateNew(Stream stream);

        ZipBundle ReadFromStream(Stream stream);
    }
}
