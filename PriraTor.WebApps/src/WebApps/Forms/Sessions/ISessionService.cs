using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using PriraTor.WebApps.Metadata;

namespace PriraTor.WebApps.Forms.Sessions
{
    /// <summary>
    /// A form being filled in: what was entered so far and the files attached, and the stored form it
    /// edits once it has been saved or submitted.
    /// </summary>
    public interface IFormSession
    {
        Guid Id { get; }

        Guid? FormId { get; }

        IMetadataCollection Metadata { get; }

        IEnumerable<ISessionAttachment> Attachments { get; }
    }

    public interface ISessionAttachment
    {
        Guid Id { get; }

        string Name { get; }

        long Length { get; }
    }

    /// <summary>
    /// A form saved for later, as listed to its user.
    /// </summary>
    public interface IForm
    {
        Guid Id { get; }

        DateTimeOffset Created { get; }

        DateTimeOffset LastAccessed { get; }

        string Name { get; }
    }

    /// <summary>
    /// Keeps the form sessions.
    /// </summary>
    public interface ISessionService
    {
        /// <summary>
        /// A new session on the page, filled in from the template when one is given; the result is its id.
        /// </summary>
        Task<Guid> CreateNew(string pageId, CancellationToken cancellationToken, Guid? templateId = default);

        /// <summary>
        /// A new session filled in from the stored form, with its attachments; the result is its id.
        /// </summary>
        Task<Guid> CreateFromForm(Guid formId, CancellationToken cancellationToken);

        /// <summary>
        /// The session; null when there is none.
        /// </summary>
        Task<IFormSession> GetSession(Guid sessionId, CancellationToken cancellationToken);

        Task UpdateMetadata(Guid sessionId, IMetadataCollection metadata, CancellationToken cancellationToken);

        /// <summary>
        /// Stores what the session holds as the form, which the session then edits.
        /// </summary>
        Task Persist(Guid sessionId, Guid formId, CancellationToken cancellationToken);

        Task Delete(Guid sessionId, CancellationToken cancellationToken);

        /// <summary>
        /// Attaches the content to the session; the result is the id of the attachment.
        /// </summary>
        Task<Guid> AddAttachment(Guid sessionId, string name, Stream content, CancellationToken cancellationToken);

        /// <summary>
        /// False when the session has no such attachment.
        /// </summary>
        Task<bool> RemoveAttachment(Guid sessionId, Guid attachmentId, CancellationToken cancellationToken);

        /// <summary>
        /// Copies the content of the attachment into the stream.
        /// </summary>
        Task ReadAttachment(Guid sessionId, Guid attachmentId, Stream target, CancellationToken cancellationToken);

        /// <summary>
        /// Removes the sessions (of the page, or of every page when it is null) last used before the
        /// time; the result is their ids.
        /// </summary>
        Task<Guid[]> Truncate(DateTimeOffset before, string pageId, CancellationToken cancellationToken);
    }
}
