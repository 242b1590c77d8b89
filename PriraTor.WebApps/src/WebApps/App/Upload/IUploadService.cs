using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using PriraTor.WebApps.Metadata;

namespace PriraTor.WebApps.App.Upload
{
    /// <summary>
    /// Upload sessions of the upload pages: files are gathered in a session and delivered together,
    /// with the metadata entered for them, when the session is committed.
    /// </summary>
    public interface IUploadService
    {
        /// <summary>
        /// Opens a session for the owner on the page. With <paramref name="resume"/> set, the
        /// owner's open session on the page is returned when there is one.
        /// </summary>
        Task<UploadSession> CreateSession(string pageId, string owner, bool resume);

        /// <summary>
        /// The files of the session; none for an unknown session.
        /// </summary>
        Task<IEnumerable<IUploadFile>> GetSessionFiles(string pageId, string sessionId);

        /// <summary>
        /// Stores the data under the name in the session, replacing a file of the same name.
        /// </summary>
        Task<IUploadFile> AddFileToSession(string pageId, string sessionId, string name, Stream data, CancellationToken cancellationToken);

        /// <summary>
        /// Deletes the file from the session and returns what it was.
        /// </summary>
        Task<IUploadFile> RemoveFileFromSession(string pageId, string sessionId, string name, CancellationToken cancellationToken);

        /// <summary>
        /// Opens the file for reading; null when the session has no such file. The caller owns the
        /// stream.
        /// </summary>
        Task<(Stream, IUploadFile)?> ReadFileFromSession(string pageId, string sessionId, string name, CancellationToken cancellationToken);

        /// <summary>
        /// Copies the file into the target.
        /// </summary>
        Task ReadFileFromSession(string pageId, string sessionId, string name, Stream target, CancellationToken cancellationToken);

        /// <summary>
        /// Delivers the files of the session to the page's target, each with the metadata beside
        /// it, and closes the session. Returns the files delivered.
        /// </summary>
        Task<IEnumerable<IUploadFile>> CommitSession(string pageId, string sessionId, IMetadataCollection metadata, CancellationToken cancellationToken);
    }
}
