using System.IO;
using System.Threading.Tasks;

namespace PriraTor.WebApps.FileSource.Directory
{
    /// <summary>
    /// Gathers the content in memory (or takes the stream given) and writes it to the file on Persist.
    /// </summary>
    public class DirectoryFileCreationHandle : IFileCreationHandle
    {
        private readonly FileInfo _target;

        public DirectoryFileCreationHandle(FileInfo target)
        {
            _target = target;
            Data = new MemoryStream();
        }

        public Stream Data { get; set; }

        public async Task Persist()
        {
            if (Data.CanSeek)
            {
                Data.Position = 0;
            }

            using (var output = new FileStream(_target.FullName, FileMode.Create, FileAccess.Write, FileShare.None, 4096, true))
            {
                await Data.CopyToAsync(output);
            }
        }

        public void Dispose()
        {
            Data?.Dispose();
        }
    }
}
