/*
 * Stores forms as files through an IFileSystem abstraction, with writes split between immediate
 * and deferred. CreateForm, UpdateForm, AddAttachment and RemoveAttachment put a StoredForm into
 * the per-instance _pending map, keyed by form id. Commit writes form.xml for each pending form,
 * deletes the attachment files that form no longer lists, and then empties the map. AddAttachment
 * writes the attachment content to disk at once, and DeleteForm removes the form's folder at once,
 * but an attachment listing only reaches disk at Commit. GetForm reads form.xml when it exists and
 * otherwise falls back to the pending entry.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Abstractions;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Serialization;
using PriraTor.WebApps.Common.Infrastructure.Filesystem;
using PriraTor.WebApps.Metadata;
using PriraTor.WebApps.Metadata.Serialization.Xml;
using PriraTor.WebApps.Metadata.Values;

namespace PriraTor.WebApps.Forms.Forms
{
    /// <summary>
    /// Keeps each form in a folder named by its id under the storage folder: form.xml with the metadata
    /// and the list of attachments, and the content of each attachment in attachments/{id}.
    /// </summary>
    public class FilesystemFormStorageRepository : IFormStorageRepository
    {
        /// <summary>
        /// Built once and shared by every instance, since constructing an XmlSerializer for a type
        /// is costly.
        /// </summary>
        private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(StoredFormInfo));

        private readonly IFileSystem _filesystem;
        private readonly string _root;
        /// <summary>
        /// Forms waiting for Commit. A later call for the same id replaces the earlier entry, so
        /// each id is written once per Commit.
        /// </summary>
        private readonly Dictionary<Guid, StoredForm> _pending = new Dictionary<Guid, StoredForm>();

        /// <param name="path">The storage folder, app-relative ("~/...") or physical.</param>
        public FilesystemFormStorageRepository(string path, IFileSystem filesystem, IPathResolverHelper pathResolver)
        {
            _filesystem = filesystem;
            // A path such as "~/forms" goes through the resolver, while any other path is used as
            // given.
            _root = path.StartsWith("~") ? pathResolver.Resolve(path) : path;
        }

        public Task<IForm> CreateForm(Guid formId, CancellationToken cancellationToken = default)
        {
            var form = new StoredForm(formId, new MetadataCollection(), new List<StoredAttachmentInfo>());
            // Until Commit, this form exists only in memory, so GetForm finds it only because no
            // form.xml exists yet for this id.
            _pending[formId] = form;
            return Task.FromResult<IForm>(form);
        }

        public Task UpdateForm(IForm form, CancellationToken cancellationToken = default)
        {
            // A StoredForm is kept by reference, so changes made to that object before Commit are
            // written too.
            _pending[form.Id] = asStored(form);
            return Task.CompletedTask;
        }

        public Task<IForm> GetForm(Guid formId, CancellationToken cancellationToken = default)
        {
            var file = _filesystem.Path.Combine(folder(formId), "form.xml");
            // The saved file takes precedence, so once form.xml exists, a pending update is not
            // visible here until Commit writes it.
            if (!_filesystem.File.Exists(file))
                return Task.FromResult<IForm>(_pending.TryGetValue(formId, out var pending) ? pending : null);

            StoredFormInfo info;
            using (var stream = _filesystem.File.OpenRead(file))
                info = (StoredFormInfo)Serializer.Deserialize(stream);
            // A missing Metadata or Attachments element gives an empty collection. The result is a
            // new object that is not in _pending, so its changes are saved only after it is passed
            // to UpdateForm or to an attachment method.
            return Task.FromResult<IForm>(new StoredForm(formId, info.Metadata?.Metadata ?? new MetadataCollection(), info.Attachments ?? new List<StoredAttachmentInfo>()));
        }

        public Task DeleteForm(Guid formId, CancellationToken cancellationToken = default)
        {
            // Deleting needs no Commit: the pending entry goes and the folder, with its
            // attachments, is removed recursively.
            _pending.Remove(formId);
            var directory = folder(formId);
            if (_filesystem.Directory.Exists(directory))
                _filesystem.Directory.Delete(directory, true);
            return Task.CompletedTask;
        }

        public Task Commit(CancellationToken cancellationToken = default)
        {
            foreach (var form in _pending.Values)
            {
                var directory = folder(form.Id);
                _filesystem.Directory.CreateDirectory(directory);
                // Null metadata is written as an empty collection, and the proxy exists only to
                // give the metadata an XML shape.
                var info = new StoredFormInfo
                {
                    Id = form.Id,
                    Metadata = new XmlMetadataProxy(form.Metadata ?? new MetadataCollection()),
                    Attachments = form.AttachmentInfos.ToList()
                };
                var file = _filesystem.Path.Combine(directory, "form.xml");
                // File.Create truncates an existing form.xml, so the listing is replaced as a
                // whole.
                using (var stream = _filesystem.File.Create(file))
                    Serializer.Serialize(stream, info);

                // Runs after the listing is written; this is where a RemoveAttachment call finally
                // deletes the file from disk.
                removeUnlisted(form);
            }

            // Cleared only after the loop, so if an exception stops the loop, the forms already
            // written stay pending and are written again by the next Commit.
            _pending.Clear();
            return Task.CompletedTask;
        }

        public async Task AddAttachment(IForm form, Guid attachmentId, string name, Stream content, CancellationToken cancellationToken = default)
        {
            var stored = asStored(form);
            var directory = _filesystem.Path.Combine(folder(form.Id), "attachments");
            _filesystem.Directory.CreateDirectory(directory);
            long length;
            // The file is named by the id in "D" form (xxxxxxxx-xxxx-xxxx-xxxx-xxxxxxxxxxxx), and
            // File.Create overwrites any earlier content for the same id.
            using (var target = _filesystem.File.Create(_filesystem.Path.Combine(directory, attachmentId.ToString("D"))))
            {
                await content.CopyToAsync(target, 81920, cancellationToken);
                // The length comes from the written file rather than the source, so content need
                // not be a seekable stream.
                length = target.Length;
            }

            // Drops any entry with the same id first, so a replaced attachment is listed only
            // once.
            stored.AttachmentInfos.RemoveAll(a => a.Id == attachmentId);
            stored.AttachmentInfos.Add(new StoredAttachmentInfo { Id = attachmentId, Name = name, Length = length });
            _pending[form.Id] = stored;
        }

        public void RemoveAttachment(IForm form, Guid attachmentId)
        {
            var stored = asStored(form);
            // Only the listing changes here, and the file stays on disk until Commit's
            // removeUnlisted.
            stored.AttachmentInfos.RemoveAll(a => a.Id == attachmentId);
            _pending[form.Id] = stored;
        }

        /// <summary>
        /// Opens the file directly, without checking that the form lists this attachment.
        /// </summary>
        public Stream OpenAttachment(Guid formId, Guid attachmentId) =>
            _filesystem.File.OpenRead(_filesystem.Path.Combine(folder(formId), "attachments", attachmentId.ToString("D")));

        private void removeUnlisted(StoredForm form)
        {
            var directory = _filesystem.Path.Combine(folder(form.Id), "attachments");
            if (!_filesystem.Directory.Exists(directory))
                return;
            foreach (var file in _filesystem.Directory.GetFiles(directory))
            {
                // A file whose name does not parse as a Guid, or whose id is not listed, is
                // deleted.
                if (!Guid.TryParse(_filesystem.Path.GetFileName(file), out var id) || form.AttachmentInfos.All(a => a.Id != id))
                    _filesystem.File.Delete(file);
            }
        }

        /// <summary>
        /// Each form has its own folder, named by its id in "D" form under the root.
        /// </summary>
        private string folder(Guid formId) => _filesystem.Path.Combine(_root, formId.ToString("D"));

        /// <summary>
        /// A foreign IForm is copied into a new StoredForm, with a new attachment list but the same
        /// metadata object.
        /// </summary>
        private static StoredForm asStored(IForm form) =>
            form as StoredForm ?? new StoredForm(form.Id, form.Metadata,
                form.Attachments.Select(a => new StoredAttachmentInfo { Id = a.Id, Name = a.Name, Length = a.Length }).ToList());

        private class StoredForm : IForm
        {
            public StoredForm(Guid id, IMetadataCollection metadata, List<StoredAttachmentInfo> attachments)
            {
                Id = id;
                Metadata = metadata;
                AttachmentInfos = attachments;
            }

            public Guid Id { get; }

            public IMetadataCollection Metadata { get; set; }

            public List<StoredAttachmentInfo> AttachmentInfos { get; }

            /// <summary>
            /// Exposes the same list as AttachmentInfos, so edits to AttachmentInfos show here at
            /// once.
            /// </summary>
            public IEnumerable<IFormAttachment> Attachments => AttachmentInfos;
        }
    }

    /// <summary>
    /// The serialized root element is "Form", and each attachment becomes an "Attachment" element
    /// whose Id, Name and Length are attributes.
    /// </summary>
    [XmlRoot("Form")]
    public class StoredFormInfo
    {
        public Guid Id { get; set; }

        public XmlMetadataProxy Metadata { get; set; }

        [XmlArrayItem("Attachment")]
        public List<StoredAttachmentInfo> Attachments { get; set; }
    }

    public class StoredAttachmentInfo : IFormAttachment
    {
        [XmlAttribute]
        public Guid Id { get; set; }

        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public long Length { get; set; }
    }
}
