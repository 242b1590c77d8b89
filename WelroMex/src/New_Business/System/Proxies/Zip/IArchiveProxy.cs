/*
 * Mirrors much of ZipArchive behind an interface. Entries are created, looked up or listed as
 * IArchiveEntryProxy, the archive can be flushed and disposed, and Mode reports its
 * ZipArchiveMode.
 */
using System;
using System.Collections.ObjectModel;
using System.IO.Compression;

namespace WelroMex.New_Business.System.Proxies.Zip
{
    public interface IArchiveProxy : IDisposable
    {
        IArchiveEntryProxy CreateEntry(string entryName);

        IArchiveEntryProxy CreateEntry(string entryName, CompressionLevel compressionLevel);

        IArchiveEntryProxy GetEntry(string entryName);

        ReadOnlyCollection<IArchiveEntryProxy> Entries { get; }

        ZipArchiveMode Mode { get; }

        void Flush();
    }    
}
