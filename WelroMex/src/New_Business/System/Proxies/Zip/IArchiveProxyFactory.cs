/*
 * Opens an archive proxy over a supplied stream.
 */
using System.IO;

namespace WelroMex.New_Business.System.Proxies.Zip
{
    public interface IArchiveProxyFactory
    {
        IArchiveProxy Open(Stream stream);
    }
}
