using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace PriraTor.WebApps.FileManagement
{
    /// <summary>
    /// The stored files. Content is written as soon as it is changed; the index (names, metadata,
    /// history) of the files got or created here is written on <see cref="Commit"/> or
    /// <see cref="Save"/>.
    /// </summary>
    public interface IFileStorageRepository
    {
        /// <summary>
        /// The file with all its parts, tracked for <see cref="Commit"/>; null when there is none.
        /// </summary>
        IFile Get(Guid id);

        /// <summary>
        /// The files found among the ids, with the parts asked for (all when
        /// <paramref name="inclusions"/> is null); they are not tracked.
        /// </summary>
        Task<IEnumerable<IFile>> Get(Guid[] ids, FileDetailInclusions inclusions, CancellationToken cancellationToken = default);

        /// <summary>
        /// A new empty file with a new id, tracked for <see cref="Commit"/>.
        /// </summary>
        IFile Create();

        /// <summary>
        /// The files whose subject name contains the term, ignoring case.
        /// </summary>
        IEnumerable<IFile> Find(string term);

        /// <summary>
        /// Writes the index of one file.
        /// </summary>
        Task Save(IFile file);

        /// <summary>
        /// Writes the index of every file got or created here.
        /// </summary>
        Task Commit();
    }
}
