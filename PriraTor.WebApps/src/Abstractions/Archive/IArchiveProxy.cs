using System;
using System.Collections.Generic;
using System.IO.Compression;

namespace PriraTor.Abstractions.Archive
{
    /// <summary>
    /// A zip archive over a stream that stays open after the archive is disposed.
    /// </summary>
    public interface IArchiveProxy : IDisposable
    {
        IReadOnlyCollection<IArchiveEntryProxy> Entries { get; }

        ZipArchiveMode Mode { get; }

        /// <summary>
        /// The entry of that full name, or null.
        /// </summary>
        IArchiveEntryProxy GetEntry(string entryName);

        IArchiveEntryProxy CreateEntry(string entryName);
    }
}
