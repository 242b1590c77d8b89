/*
 * Wraps a ZipArchive over a caller-owned stream so that entries can be created, looked up and
 * listed through proxies. The archive is opened with leaveOpen set, so disposing it writes pending
 * changes without closing the stream. Flush relies on this to commit changes and then reopen a
 * fresh archive on the same stream in the same mode.
 */
namespace WelroMex.New_Business.System.Proxies.Zip
{
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Collections.ObjectModel;
    using global::System.IO;
    using global::System.IO.Compression;
    using global::System.Linq;

    internal class ArchiveProxy : IArchiveProxy
    {
        private readonly Stream _stream;
        private readonly ZipArchiveMode _mode;
        /// <summary>
        /// Not readonly because Flush replaces the archive; entry proxies obtained before a Flush
        /// still wrap entries of the disposed archive.
        /// </summary>
        private ZipArchive _archive;

        public ArchiveProxy(Stream stream, ZipArchiveMode mode)
        {
            this._stream = stream;
            this._mode = mode;
            // The true argument leaves the stream open when the archive is disposed.
            this._archive = new ZipArchive(stream, mode, true);
        }

        /// <summary>
        /// Disposing writes the pending entries and central directory to the stream; reopening in
        /// the same mode lets later calls work on the updated content.
        /// </summary>
        public void Flush()
        {
            // Close the archive
            this._archive.Dispose();

            // Ensure that the file is kept open
            this._archive = new ZipArchive(this._stream, this._mode, true);
        }

        public IArchiveEntryProxy CreateEntry(string entryName)
        {
            return new ArchiveEntryProxy(this._archive.CreateEntry(entryName), this);
        }

        public IArchiveEntryProxy CreateEntry(string entryName, CompressionLevel compressionLevel)
        {
            throw new NotImplementedException("Compression levels currently not supported");
        }

        public void Dispose()
        {
            this._archive.Dispose();
        }

        public IArchiveEntryProxy GetEntry(string entryName)
        {
            var entry = this._archive.GetEntry(entryName);
            // Returns null instead of a proxy when no entry has that name.
            return entry == null ? null : new ArchiveEntryProxy(entry, this);
        }

        /// <summary>
        /// Builds a new list of new proxies on every read, so proxies from two reads are never the
        /// same objects.
        /// </summary>
        public ReadOnlyCollection<IArchiveEntryProxy> Entries => this._archive.Entries.Select(entry => new ArchiveEntryProxy(entry, this)).Cast<IArchiveEntryProxy>().ToList().AsReadOnly();

        public ZipArchiveMode Mode => this._archive.Mode;
    }
}
