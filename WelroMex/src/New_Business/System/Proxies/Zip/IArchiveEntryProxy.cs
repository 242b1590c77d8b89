/*
 * Mirrors the members of ZipArchiveEntry behind an interface, and links back to its IArchiveProxy.
 */
using System;
using System.IO;


namespace WelroMex.New_Business.System.Proxies.Zip
{
    public interface IArchiveEntryProxy
    {
        void Delete();
        Stream Open();
        IArchiveProxy Archive { get; }
        long CompressedLength { get; }
        string FullName { get; }
        DateTimeOffset LastWriteTime { get; set; }
        long Length { get; }
        string Name { get; }
    }
}
