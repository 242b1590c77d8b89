/*
 * Keeps file records in an EF Core context and file content on disk under FileStorageLocation.
 * Files got by id or created here are kept in a map, one instance per id. Commit writes each of
 * these files' index before saving the context. Lookups by several ids and searches return
 * untracked files with fewer parts. The Read methods copy content from disk by id alone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using PriraTor.WebApps.FileManagement.Infrastructure.EF;
using Serilog;

namespace PriraTor.WebApps.FileManagement
{
    /// <summary>
    /// Stores file content under the storage folder and its index in SQLite.
    /// </summary>
    public class FileStorageRepository : IFileStorageRepository, IFileStorageService
    {
        private static readonly FileDetailInclusions SubjectOnly = new FileDetailInclusions
        {
            Artefacts = false,
            Attachments = false,
            History = false,
            Metadata = false
        };

        private readonly FileStorageContext _context;
        private readonly FileStorageLocation _location;
        /// <summary>
        /// Files handed out by Get(Guid) and Create, keyed by id; Commit walks these.
        /// </summary>
        private readonly Dictionary<Guid, StoredFile> _tracked = new Dictionary<Guid, StoredFile>();
        private readonly ILogger _logger = Log.ForContext<FileStorageRepository>();

        public FileStorageRepository(FileStorageContext context, FileStorageLocation location)
        {
            _context = context;
            _location = location;
        }

        public IFile Get(Guid id)
        {
            // A tracked instance wins over the database, so a second Get keeps changes not yet
            // committed.
            if (_tracked.TryGetValue(id, out var tracked))
            {
                return tracked;
            }

            var record = _context.Files
                .Include(f => f.Attachments)
                .Include(f => f.Artefacts)
                .SingleOrDefault(f => f.Id == id);

            if (record == null)
            {
                _logger.Debug("File {fileId} does not exist", id);
                return null;
            }

            return track(new StoredFile(record, _location, FileDetailInclusions.All));
        }

        public async Task<IEnumerable<IFile>> Get(Guid[] ids, FileDetailInclusions inclusions, CancellationToken cancellationToken = default)
        {
            inclusions = inclusions ?? FileDetailInclusions.All;

            // A no-tracking query: the files built from it are not added to _tracked either, so
            // Commit ignores them.
            IQueryable<FileRecord> query = _context.Files.AsNoTracking();
            if (inclusions.Attachments)
            {
                query = query.Include(f => f.Attachments);
            }

            if (inclusions.Artefacts)
            {
                query = query.Include(f => f.Artefacts);
            }

            // Ids with no record are skipped, so the result can be shorter than ids.
            var records = await query.Where(f => ids.Contains(f.Id)).ToListAsync(cancellationToken);

            return records.Select(r => (IFile) new StoredFile(r, _location, inclusions)).ToList();
        }

        public IFile Create()
        {
            // The record is only added to the context; it reaches the database on Save or Commit.
            var record = new FileRecord { Id = Guid.NewGuid(), Created = DateTime.UtcNow };
            _context.Files.Add(record);
            _logger.Debug("Created file {fileId}", record.Id);
            return track(new StoredFile(record, _location, FileDetailInclusions.All));
        }

        public IEnumerable<IFile> Find(string term)
        {
            // Matches subject names containing the term anywhere; for example, "invoice" becomes
            // "%invoice%".
            var pattern = "%" + term + "%";
            return _context.Files
                .AsNoTracking()
                .Where(f => EF.Functions.Like(f.SubjectName, pattern))
                .ToList()
                .Select(r => (IFile) new StoredFile(r, _location, SubjectOnly))
                .ToList();
        }

        /// <summary>
        /// The file must be a StoredFile, or the cast throws. SaveChangesAsync saves every pending
        /// change in the context, not only this file's.
        /// </summary>
        public async Task Save(IFile file)
        {
            ((StoredFile) file).WriteIndex();
            await _context.SaveChangesAsync();
        }

        public async Task Commit()
        {
            // Each file writes its index into its record first, so the save that follows carries
            // it.
            foreach (var file in _tracked.Values)
            {
                file.WriteIndex();
            }

            await _context.SaveChangesAsync();
        }

        public Task ReadSubject(Guid fileId, Stream output, CancellationToken cancellationToken)
        {
            // Copies from the subject path for the id without reading any record.
            return StoredContent.CopyTo(_location.Subject(fileId), output, cancellationToken);
        }

        public Task ReadAttachment(Guid fileId, Guid attachmentId, Stream output, CancellationToken cancellationToken)
        {
            return StoredContent.CopyTo(_location.Attachment(fileId, attachmentId), output, cancellationToken);
        }

        public Task ReadArtefact(Guid fileId, Guid artefactId, Stream output, CancellationToken cancellationToken)
        {
            return StoredContent.CopyTo(_location.Artefact(fileId, artefactId), output, cancellationToken);
        }

        private StoredFile track(StoredFile file)
        {
            _tracked[file.Id] = file;
            return file;
        }
    }
}
