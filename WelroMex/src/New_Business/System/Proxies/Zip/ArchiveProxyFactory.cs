/*
 * Opens a stream as an updatable zip archive proxy, rejecting a null stream with
 * ArgumentException.
 */
namespace WelroMex.New_Business.System.Proxies.Zip
{
    using global::System;
    using global::System.IO.Compression;

    public class ArchiveProxyFactory : IArchiveProxyFactory
    {
        public IArchiveProxy Open(global::System.IO.Stream stream) => new ArchiveProxy(stream ?? throw new ArgumentException(nameof(stream)), ZipArchiveMode.Update);
    }
}
