/*
 * Stores form sessions on disk under one root folder. Each session is a folder named by its id,
 * holding session.xml (written through XmlSessionReader) and one file per attachment under
 * attachments. Writes go through locked, which holds one static semaphore, so changes made by any
 * instance run one at a time; GetSession and ReadAttachment read without it. change reads
 * session.xml, applies an edit, stamps LastAccessed and writes the file back, and UpdateMetadata,
 * Persist, AddAttachment and RemoveAttachment all use it. Sessions start from a template or a
 * stored form, Persist copies one back into form storage, and Truncate deletes sessions last used
 * before a time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Abstractions;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PriraTor.WebApps.Forms.Forms;
using PriraTor.WebApps.Forms.Sessions.Serialization;
using PriraTor.WebApps.Forms.Templates;
using PriraTor.WebApps.Metadata;
using PriraTor.WebApps.Metadata.Serialization.Xml;
using PriraTor.WebApps.Metadata.Values;
using Serilog;

namespace PriraTor.WebApps.Forms.Sessions
{
    /// <summary>
    /// Keeps each session in a folder named by its id: session.xml and the content of each attachment
    /// in attachments/{id}. Changes to sessions are made one at a time.
    /// </summary>
    public class DirectSessionService : ISessionService
    {
        /// <summary>
        /// The semaphore is static, so every instance in the process shares it whatever its root,
        /// and its count of 1 lets one holder in at a time. It is not reentrant, so calling locked
        /// from inside a locked action would wait forever.
        /// </summary>
        private static readonly SemaphoreSlim Mutex = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Every path and file operation goes through this folder's FileSystem, so the whole
        /// service runs on whatever file system the folder belongs to.
        /// </summary>
        private readonly DirectoryInfoBase _root;
        private readonly XmlSessionReader _reader = new XmlSessionReader();
        /// <summary>
        /// A factory that is called once per operation, in CreateFromForm and in Persist.
        /// </summary>
        private readonly Func<IFormStorageRepository> _formStorage;
        private readonly ITemplateService _templates;
        private readonly ILogger _logger = Log.ForContext<DirectSessionService>();

        public DirectSessionService(DirectoryInfoBase root, Func<IFormStorageRepository> formStorage, ITemplateService templates)
        {
            _root = root;
            _formStorage = formStorage;
            _templates = templates;
        }

        private IFileSystem Filesystem => _root.FileSystem;

        /// <summary>
        /// The template's metadata is deep-cloned so edits to the session do not reach the template
        /// object. With no template, or a template whose metadata is null, the session starts with
        /// an empty collection. A missing template throws before anything is written.
        /// </summary>
        public async Task<Guid> CreateNew(string pageId, CancellationToken cancellationToken, Guid? templateId = default)
        {
            IMetadataCollection metadata = new MetadataCollection();
            if (templateId.HasValue)
            {
                var template = await _templates.Get(pageId, templateId.Value, cancellationToken)
                               ?? throw new InvalidOperationException($"Template {templateId} of page {pageId} does not exist");
                metadata = template.Metadata?.CloneDeep() ?? metadata;
            }

            // FormId is null, so this session edits no stored form until Persist sets it.
            var session = newSession(pageId, null, metadata);
            await locked(() => write(session));
            _logger.Debug("Created session {sessionId} on page {pageId}", session.Id, pageId);
            return session.Id;
        }

        /// <summary>
        /// The form is read before the lock is taken. Inside the lock each attachment is copied
        /// into the session folder under its own id, and session.xml is written last, so the saved
        /// list names only files already copied. PageId is null here, so a Truncate given a pageId
        /// never removes these sessions.
        /// </summary>
        public async Task<Guid> CreateFromForm(Guid formId, CancellationToken cancellationToken)
        {
            var storage = _formStorage();
            var form = await storage.GetForm(formId, cancellationToken)
                       ?? throw new InvalidOperationException($"Form {formId} has no stored data");

            var session = newSession(null, formId, form.Metadata?.CloneDeep() ?? new MetadataCollection());
            await locked(async () =>
            {
                foreach (var attachment in form.Attachments)
                {
                    // Each source stream is disposed before the next attachment is opened.
                    using (var content = storage.OpenAttachment(formId, attachment.Id))
                        session.Attachments.Add(await writeAttachment(session.Id, attachment.Id, attachment.Name, content, cancellationToken));
                }

                write(session);
            });
            _logger.Debug("Created session {sessionId} from form {formId}", session.Id, formId);
            return session.Id;
        }

        /// <summary>
        /// Reads without the lock and does not update LastAccessed. The result is null when
        /// session.xml is absent.
        /// </summary>
        public Task<IFormSession> GetSession(Guid sessionId, CancellationToken cancellationToken)
        {
            var session = read(sessionId);
            return Task.FromResult<IFormSession>(session == null ? null : new FormSession(session));
        }

        /// <summary>
        /// Replaces the saved metadata as a whole rather than merging it. Going through change, it
        /// also refreshes LastAccessed and throws when the session does not exist.
        /// </summary>
        public Task UpdateMetadata(Guid sessionId, IMetadataCollection metadata, CancellationToken cancellationToken) =>
            change(sessionId, session =>
            {
                session.SavedMetadata = new XmlMetadataProxy(metadata);
                return Task.CompletedTask;
            });

        /// <summary>
        /// Loads the form, or creates it under this id, and overwrites its metadata with the
        /// session's. It then removes stored attachments the session lacks and hands every session
        /// attachment to AddAttachment, including ones already stored. For example, a form with A
        /// and B and a session with B and C loses A, and B and C are added. The session records the
        /// form id only after Commit returns, and change then writes it.
        /// </summary>
        public Task Persist(Guid sessionId, Guid formId, CancellationToken cancellationToken) =>
            change(sessionId, async session =>
            {
                var storage = _formStorage();
                var form = await storage.GetForm(formId, cancellationToken) ?? await storage.CreateForm(formId, cancellationToken);
                form.Metadata = session.SavedMetadata?.Metadata ?? new MetadataCollection();

                // ToList collects the attachments to drop before RemoveAttachment can alter
                // form.Attachments during the loop.
                foreach (var gone in form.Attachments.Where(a => session.Attachments.All(s => s.Id != a.Id)).ToList())
                    storage.RemoveAttachment(form, gone.Id);
                foreach (var attachment in session.Attachments)
                {
                    using (var content = Filesystem.File.OpenRead(attachmentPath(session.Id, attachment.Id)))
                        await storage.AddAttachment(form, attachment.Id, attachment.Name, content, cancellationToken);
                }

                await storage.UpdateForm(form, cancellationToken);
                await storage.Commit(cancellationToken);
                session.FormId = formId;
            });

        /// <summary>
        /// Deletes the whole folder recursively under the lock. An unknown id does nothing, unlike
        /// the change-based methods, which throw.
        /// </summary>
        public Task Delete(Guid sessionId, CancellationToken cancellationToken) =>
            locked(() =>
            {
                var directory = folder(sessionId);
                if (Filesystem.Directory.Exists(directory))
                    Filesystem.Directory.Delete(directory, true);
            });

        /// <summary>
        /// The id is chosen before the lock so it can be returned. Path.GetFileName strips folder
        /// parts from the given name, so "docs/a.pdf" is kept as "a.pdf". The file itself is stored
        /// under the id, so the name affects only the record.
        /// </summary>
        public async Task<Guid> AddAttachment(Guid sessionId, string name, Stream content, CancellationToken cancellationToken)
        {
            var attachmentId = Guid.NewGuid();
            await change(sessionId, async session =>
                session.Attachments.Add(await writeAttachment(sessionId, attachmentId, Path.GetFileName(name), content, cancellationToken)));
            return attachmentId;
        }

        /// <summary>
        /// removed is set inside the edit and read after change completes. The file is deleted even
        /// when no entry matched, and session.xml is rewritten with a new LastAccessed either way.
        /// </summary>
        public async Task<bool> RemoveAttachment(Guid sessionId, Guid attachmentId, CancellationToken cancellationToken)
        {
            var removed = false;
            await change(sessionId, session =>
            {
                removed = session.Attachments.RemoveAll(a => a.Id == attachmentId) > 0;
                var file = attachmentPath(sessionId, attachmentId);
                if (Filesystem.File.Exists(file))
                    Filesystem.File.Delete(file);
                return Task.CompletedTask;
            });
            return removed;
        }

        /// <summary>
        /// Takes no lock and leaves LastAccessed as it is; a missing file makes OpenRead throw.
        /// 81920 is the copy buffer size in bytes.
        /// </summary>
        public async Task ReadAttachment(Guid sessionId, Guid attachmentId, Stream target, CancellationToken cancellationToken)
        {
            using (var content = Filesystem.File.OpenRead(attachmentPath(sessionId, attachmentId)))
                await content.CopyToAsync(target, 81920, cancellationToken);
        }

        /// <summary>
        /// Folders whose names are not Guids, or that lack session.xml, are skipped and left in
        /// place. The stored UTC LastAccessed is compared with before.UtcDateTime, and a session
        /// used exactly at that moment is kept, since the test is &gt;=.
        /// </summary>
        public async Task<Guid[]> Truncate(DateTimeOffset before, string pageId, CancellationToken cancellationToken)
        {
            var removed = new List<Guid>();
            await locked(() =>
            {
                if (!_root.Exists)
                    return;
                foreach (var directory in _root.EnumerateDirectories())
                {
                    if (!Guid.TryParse(directory.Name, out var id))
                        continue;
                    var session = read(id);
                    if (session == null || session.LastAccessed >= before.UtcDateTime || pageId != null && session.PageId != pageId)
                        continue;
                    directory.Delete(true);
                    removed.Add(id);
                }
            });
            return removed.ToArray();
        }

        /// <summary>
        /// Created and LastAccessed share one timestamp, and Username stays null.
        /// </summary>
        private SessionInfo newSession(string pageId, Guid? formId, IMetadataCollection metadata)
        {
            var now = DateTime.UtcNow;
            return new SessionInfo
            {
                Id = Guid.NewGuid(),
                PageId = pageId,
                FormId = formId,
                Created = now,
                LastAccessed = now,
                SavedMetadata = new XmlMetadataProxy(metadata)
            };
        }

        /// <summary>
        /// Creates the attachments folder first. File.Create replaces any file already under this
        /// id, and Length is the size of the written file once the copy finishes. Callers add the
        /// returned record to the session only after the content is on disk.
        /// </summary>
        private async Task<SessionAttachmentInfo> writeAttachment(Guid sessionId, Guid attachmentId, string name, Stream content, CancellationToken cancellationToken)
        {
            var file = attachmentPath(sessionId, attachmentId);
            Filesystem.Directory.CreateDirectory(Filesystem.Path.GetDirectoryName(file));
            using (var target = Filesystem.File.Create(file))
            {
                await content.CopyToAsync(target, 81920, cancellationToken);
                return new SessionAttachmentInfo { Id = attachmentId, Name = name, Length = target.Length };
            }
        }

        /// <summary>
        /// Reading, editing and writing happen within one hold of the lock, so two concurrent
        /// changes cannot lose each other's edits. If the edit throws, session.xml is not
        /// rewritten, though files the edit already wrote stay.
        /// </summary>
        private Task change(Guid sessionId, Func<SessionInfo, Task> change) =>
            locked(async () =>
            {
                var session = read(sessionId) ?? throw new InvalidOperationException($"Session {sessionId} does not exist");
                await change(session);
                session.LastAccessed = DateTime.UtcNow;
                write(session);
            });

        /// <summary>
        /// Release sits in finally so a throwing action cannot keep the lock. WaitAsync is given no
        /// token, so waiting for the lock cannot be cancelled.
        /// </summary>
        private static async Task locked(Func<Task> action)
        {
            await Mutex.WaitAsync();
            try
            {
                await action();
            }
            finally
            {
                Mutex.Release();
            }
        }

        /// <summary>
        /// Async lambdas bind to the Func&lt;Task&gt; overload and are awaited; this overload wraps
        /// bodies that are synchronous.
        /// </summary>
        private static Task locked(Action action) => locked(() =>
        {
            action();
            return Task.CompletedTask;
        });

        /// <summary>
        /// Returns null when session.xml is missing; a malformed file makes the serializer throw.
        /// </summary>
        private SessionInfo read(Guid sessionId)
        {
            var file = Filesystem.Path.Combine(folder(sessionId), "session.xml");
            if (!Filesystem.File.Exists(file))
                return null;
            using (var stream = Filesystem.File.OpenRead(file))
                return _reader.Read(stream);
        }

        /// <summary>
        /// CreateDirectory does nothing when the folder exists, and File.Create truncates, so the
        /// old session.xml is fully replaced.
        /// </summary>
        private void write(SessionInfo session)
        {
            var directory = folder(session.Id);
            Filesystem.Directory.CreateDirectory(directory);
            using (var stream = Filesystem.File.Create(Filesystem.Path.Combine(directory, "session.xml")))
                _reader.Write(session, stream);
        }

        /// <summary>
        /// The "D" format gives hyphenated hex digits, which Guid.TryParse in Truncate reads back.
        /// </summary>
        private string folder(Guid sessionId) => Filesystem.Path.Combine(_root.FullName, sessionId.ToString("D"));

        private string attachmentPath(Guid sessionId, Guid attachmentId) =>
            Filesystem.Path.Combine(folder(sessionId), "attachments", attachmentId.ToString("D"));

        /// <summary>
        /// A snapshot: the attachments are copied into a new list, and null metadata becomes an
        /// empty collection.
        /// </summary>
        private class FormSession : IFormSession
        {
            public FormSession(SessionInfo session)
            {
                Id = session.Id;
                FormId = session.FormId;
                Metadata = session.SavedMetadata?.Metadata ?? new MetadataCollection();
                Attachments = session.Attachments.ToList();
            }

            public Guid Id { get; }

            public Guid? FormId { get; }

            public IMetadataCollection Metadata { get; }

            public IEnumerable<ISessionAttachment> Attachments { get; }
        }
    }
}
