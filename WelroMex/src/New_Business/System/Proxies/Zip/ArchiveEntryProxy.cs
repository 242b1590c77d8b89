/*
 * Wraps one zip archive entry behind an interface, forwarding each member to the underlying entry
 * and keeping a reference to the archive proxy that created it.
 */
namespace WelroMex.New_Business.System.Proxies.Zip
{
    using global::System;
    using global::System.IO;
    using global::System.IO.Compression;

    internal class ArchiveEntryProxy : IArchiveEntryProxy
    {
        private readonly ZipArchiveEntry _entry;

        public ArchiveEntryProxy(ZipArchiveEntry entry, IArchiveProxy parent)
        {
            this._entry = entry;
            this.Archive = parent;
        }

        /// <summary>
        /// Removes the entry from the archive; as with any ZipArchive update, the change reaches
        /// the stream when the owning archive is flushed or disposed.
        /// </summary>
        public void Delete() => this._entry.Delete();

        public Stream Open() => this._entry.Open();

        public string FullName => this._entry.FullName;

        public IArchiveProxy Archive { get; }
        public long CompressedLength => this._entry.CompressedLength;

        public DateTimeOffset LastWriteTime
        {
            get => this._entry.LastWriteTime;
            set => this._entry.LastWriteTime = value;
        }

        public long Length => this._entry.Length;

        public string Name => this._entry.Name;

    }
}
