/*
 * Fills in the cached name and size of file rows that are flagged Stale. Rows are taken in batches
 * of 100 and read from file storage without artefacts, attachments, history or metadata. Each
 * row's flag is cleared and the batch saved, and the method returns once no stale row is left.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using PriraTor.WebApps.FileManagement;
using Serilog;

namespace PriraTor.WebApps.Indexing.ReadModel
{
    /// <summary>
    /// Copies the name and size of item files from file storage into the read model, for the files
    /// the projection marked stale (new files and files changed by pre-processing, merges or
    /// splits).
    /// </summary>
    public class CachedFilesUpdater
    {
        private const int BatchSize = 100;
        private static readonly FileDetailInclusions Inclusions = new FileDetailInclusions { Artefacts = false, Attachments = false, History = false, Metadata = false };

        private readonly IndexingReadContext _context;
        private readonly IFileStorageRepository _files;
        private readonly ILogger _logger = Log.ForContext<CachedFilesUpdater>();

        public CachedFilesUpdater(IndexingReadContext context, IFileStorageRepository files)
        {
            _context = context;
            _files = files;
        }

        public async Task Run(CancellationToken cancellationToken)
        {
            while (true)
            {
                cancellationToken.ThrowIfCancellationRequested();

                // Every loaded row is cleared before the save, so each pass picks up the next
                // stale rows and the loop ends when none remain.
                var stale = await _context.Set<FileDto>().Where(f => f.Stale).Take(BatchSize).ToListAsync(cancellationToken);
                if (!stale.Any())
                    return;

                // Grouping by id keeps ToDictionary from throwing if storage returns the same file
                // twice.
                var stored = (await _files.Get(stale.Select(f => f.Id).ToArray(), Inclusions, cancellationToken))
                    .GroupBy(f => f.Id)
                    .ToDictionary(g => g.Key, g => g.First());

                foreach (var file in stale)
                {
                    // Files that are absent or don't exist keep their old name and size but are
                    // still cleared, so they are not fetched again on every pass.
                    if (stored.TryGetValue(file.Id, out var storedFile) && storedFile.Subject != null && storedFile.Subject.Exists)
                    {
                        file.Name = storedFile.Subject.Name;
                        // Size is 0 when storage has no length for the file.
                        file.Size = storedFile.Subject.File?.Info?.Length ?? 0;
                    }
                    else
                    {
                        _logger.Debug("File {fileId} has no subject in file storage", file.Id);
                    }

                    file.Stale = false;
                }

                await _context.SaveChangesAsync(cancellationToken);
                _logger.Debug("Updated {count} cached files", stale.Count);
            }
        }
    }
}
