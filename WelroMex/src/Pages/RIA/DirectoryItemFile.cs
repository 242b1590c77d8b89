/*
 * Exposes a stored file as an indexing item file. Name, id and length come straight from the
 * wrapped file, while content is fetched through the file source service only when opened.
 */
using System.IO;
using PriraTor.WebApps.FileSource;
using WelroMex.New_Core.Interfaces.Types;

namespace WelroMex.Pages.RIA
{
    internal class DirectoryItemFile : IIndexingItemFile
    {
        private readonly IFile _subject;
        private readonly IFileSourceService _sourceService;

        public DirectoryItemFile(IFile subject, IFileSourceService sourceService)
        {
            _subject = subject;
            _sourceService = sourceService;
        }

        public string Name => _subject.Name;

        public string Type => "subject";

        public string Id => _subject.Id;

        public long Length => _subject.Length;

        public Stream Open()
        {
            // The whole file is buffered in memory, and the asynchronous read is waited on
            // synchronously before the stream is returned.
            var stream = new MemoryStream();
            _sourceService.ReadFile(_subject, stream).ConfigureAwait(false).GetAwaiter().GetResult();
            // The stream is rewound because the read leaves it positioned at the end.
            stream.Position = 0;
            return stream;
        }
    }
}
