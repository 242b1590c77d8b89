/*
 * Presents a stored form, with its query-side Form, as an IBundle for generators and outputs.
 * Metadata is taken from the stored form when the adapter is built. Attachments are opened lazily
 * through the repository, and artefacts accumulate in this instance's own list. History is always
 * empty, and the subject is a placeholder that has no file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using PriraTor.WebApps.Bundle;
using PriraTor.WebApps.Files;
using PriraTor.WebApps.Metadata;
using Form = PriraTor.WebApps.Forms.Queries.Form;

namespace PriraTor.WebApps.Forms.Forms
{
    /// <summary>
    /// A stored form seen as a bundle: its metadata and attachments, no subject file. Artefacts made
    /// from it (for example its PDF) are added with <see cref="AddArtefact"/>. The stored form is not
    /// changed through the bundle.
    /// </summary>
    public class StoredFormAdapter : IBundle
    {
        private readonly Form _form;
        private readonly IForm _stored;
        private readonly IFormStorageRepository _storage;
        private readonly List<IArtefact> _artefacts = new List<IArtefact>();

        public StoredFormAdapter(Form form, IForm stored, IFormStorageRepository storage)
        {
            _form = form;
            _stored = stored;
            _storage = storage;
            // Only the reference is copied, so setting Metadata later leaves _stored.Metadata
            // unchanged, while edits to the shared collection object affect both.
            Metadata = stored.Metadata;
        }

        /// <summary>
        /// A new info object is returned on each read, with the query form's id in "D" form.
        /// </summary>
        public IBundleInfo Info => new FormBundleInfo(_form.Id.ToString("D"));

        /// <summary>
        /// The placeholder subject takes its name from the form's Token.
        /// </summary>
        public ISubjectFile Subject => new NoSubject(_form.Token);

        public IEnumerable<IAttachment> Attachments =>
            _stored.Attachments.Select(a => (IAttachment)new FormAttachment(a, () => _storage.OpenAttachment(_form.Id, a.Id))).ToList();

        public IEnumerable<IArtefact> Artefacts => _artefacts;

        public IMetadataCollection Metadata { get; set; }

        public IEnumerable<IHistoryEvent> History => Enumerable.Empty<IHistoryEvent>();

        /// <summary>
        /// Artefacts live only in this adapter, kept in the order they were added.
        /// </summary>
        public void AddArtefact(IArtefact artefact) => _artefacts.Add(artefact);

        private class FormBundleInfo : IBundleInfo
        {
            public FormBundleInfo(string id)
            {
                Id = id;
            }

            public string Id { get; }
        }

        private class FormAttachment : IAttachment, IAttachmentInfo
        {
            private readonly IFormAttachment _attachment;
            private readonly Func<Stream> _open;

            public FormAttachment(IFormAttachment attachment, Func<Stream> open)
            {
                _attachment = attachment;
                _open = open;
            }

            public IAttachmentInfo Info => this;

            public string Id => _attachment.Id.ToString("D");

            public string Name => _attachment.Name;

            public long Length => _attachment.Length;

            public Stream Open() => _open();

            /// <summary>
            /// A stored form's attachment cannot be rewritten through the bundle.
            /// </summary>
            public Task OverwriteFrom(Stream stream) => throw new NotSupportedException("The attachments of a stored form are read through its bundle only");
        }

        private class NoSubject : ISubjectFile
        {
            public NoSubject(string name)
            {
                Name = name;
            }

            public string Name { get; }

            /// <summary>
            /// Exists is false, so callers should check it before calling Open or Create, both of
            /// which throw.
            /// </summary>
            public bool Exists => false;

            public IAttachment File => null;

            public Stream Open() => throw new FileNotFoundException("A form bundle has no subject file");

            public Task Create(string name, bool overwrite = false) => throw new NotSupportedException("A form bundle has no subject file");

            public Task Add(Stream stream) => throw new NotSupportedException("A form bundle has no subject file");

            /// <summary>
            /// Removing a subject that does not exist succeeds and does nothing.
            /// </summary>
            public Task Remove() => Task.CompletedTask;
        }
    }
}
