using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using PriraTor.WebApps.Metadata;

namespace PriraTor.WebApps.Forms.Forms
{
    /// <summary>
    /// The data of a form kept beside its events: what was filled in and the files attached to it.
    /// </summary>
    public interface IForm
    {
        Guid Id { get; }

        IMetadataCollection Metadata { get; set; }

        IEnumerable<IFormAttachment> Attachments { get; }
    }

    public interface IFormAttachment
    {
        Guid Id { get; }

        string Name { get; }

        long Length { get; }
    }

    /// <summary>
    /// Keeps the data of forms. Created and updated forms are saved by <see cref="Commit"/>; attachment
    /// content and deletions are written at once. A read sees the saved form, else one created and not
    /// yet saved.
    /// </summary>
    public interface IFormStorageRepository
    {
        /// <summary>
        /// A new empty form with this id.
        /// </summary>
        Task<IForm> CreateForm(Guid formId, CancellationToken cancellationToken = default);

        Task UpdateForm(IForm form, CancellationToken cancellationToken = default);

        /// <summary>
        /// The form with this id; null when there is none.
        /// </summary>
        Task<IForm> GetForm(Guid formId, CancellationToken cancellationToken = default);

        Task DeleteForm(Guid formId, CancellationToken cancellationToken = default);

        Task Commit(CancellationToken cancellationToken = default);

        /// <summary>
        /// Writes the content as an attachment of the form, replacing one with the same id; the form
        /// lists it once it is updated.
        /// </summary>
        Task AddAttachment(IForm form, Guid attachmentId, string name, Stream content, CancellationToken cancellationToken = default);

        /// <summary>
        /// Takes the attachment off the form; its content goes when the form is updated.
        /// </summary>
        void RemoveAttachment(IForm form, Guid attachmentId);

        /// <summary>
        /// A new read stream over the content of the attachment; the caller disposes it.
        /// </summary>
        Stream OpenAttachment(Guid formId, Guid attachmentId);
    }
}
