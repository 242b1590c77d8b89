/*
 * Wraps System.IO.Compression's ZipArchive and its entries behind the archive proxy interfaces, so
 * callers work only through those interfaces. Open builds the archive over the caller's stream,
 * and each proxy forwards its calls to the wrapped archive or entry. Entry proxies are created
 * fresh on each access, so two proxies for one entry are different objects over the same
 * ZipArchiveEntry.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace PriraTor.Abstractions.Archive
{
    public class ArchiveProxyFactory : IArchiveProxyFactory
    {
        public IArchiveProxy Open(Stream stream, ZipArchiveMode mode) =>
            new ArchiveProxy(new ZipArchive(stream ?? throw new ArgumentNullException(nameof(stream)), mode, true));

        private class ArchiveProxy : IArchiveProxy
        {
            private readonly ZipArchive _archive;

            public ArchiveProxy(ZipArchive archive)
            {
                _archive = archive;
            }

            public IReadOnlyCollection<IArchiveEntryProxy> Entries =>
                _archive.Entries.Select(e => (IArchiveEntryProxy) new ArchiveEntryProxy(e)).ToList();

            public ZipArchiveMode Mode => _archive.Mode;

            public IArchiveEntryProxy GetEntry(string entryName)
            {
                var entry = _archive.GetEntry(entryName);
                // ZipArchive.GetEntry returns null for an unknown name; that null is passed on
                // rather than wrapped.
                return entry == null ? null : new ArchiveEntryProxy(entry);
            }

            public IArchiveEntryProxy CreateEntry(string entryName) => new ArchiveEntryProxy(_archive.CreateEntry(entryName));

            public void Dispose() => _archive.Dispose();
        }

        private class ArchiveEntryProxy : IArchiveEntryProxy
        {
            private readonly ZipArchiveEntry _entry;

            public ArchiveEntryProxy(ZipArchiveEntry entry)
            {
                _entry = entry;
            }

            public string FullName => _entry.FullName;

            public string Name => _entry.Name;

            /// <summary>
            /// An entry written since the archive was opened has no length until the archive is saved.
            /// </summary>
            public long Length
            {
                get
                {
                    try
                    {
                        // Reading Length can throw while the archive is in Create mode or after
                        // the entry was opened for writing; those two exception types give 0, and
                        // any other exception propagates.
                        return _entry.Length;
                    }
                    catch (Exception ex) when (ex is InvalidOperationException || ex is NotSupportedException)
                    {
                        return 0;
                    }
                }
            }

            public Stream Open() => _entry.Open();

            public void Delete() => _entry.Delete();
        }
    }
}
