using System;
using System.Collections.Generic;

namespace PriraTor.WebApps.FileManagement.Infrastructure.EF
{
    /// <summary>
    /// Index row of a stored file; its content lies in the storage folder under its id.
    /// </summary>
    public class FileRecord
    {
        public Guid Id { get; set; }

        public string SubjectName { get; set; }

        public DateTime Created { get; set; }

        /// <summary>
        /// The metadata collection as JSON.
        /// </summary>
        public string Metadata { get; set; }

        /// <summary>
        /// The history events as JSON.
        /// </summary>
        public string History { get; set; }

        public List<AttachmentRecord> Attachments { get; set; } = new List<AttachmentRecord>();

        public List<ArtefactRecord> Artefacts { get; set; } = new List<ArtefactRecord>();
    }

    public class AttachmentRecord
    {
        public Guid Id { get; set; }

        public Guid FileId { get; set; }

        public string Name { get; set; }
    }

    public class ArtefactRecord
    {
        public Guid Id { get; set; }

        public Guid FileId { get; set; }

        public string Name { get; set; }

        public string Type { get; set; }
    }
}
