using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using PriraTor.WebApps.Metadata.Serialization.Xml;

namespace PriraTor.WebApps.Forms.Sessions.Serialization
{
    /// <summary>
    /// session.xml of a form session: what was filled in so far and the files attached.
    /// </summary>
    [XmlRoot("Session")]
    public class SessionInfo
    {
        public Guid Id { get; set; }

        public string PageId { get; set; }

        /// <summary>
        /// The stored form the session edits; null until it is saved or submitted.
        /// </summary>
        public Guid? FormId { get; set; }

        public string Username { get; set; }

        public DateTime Created { get; set; }

        public DateTime LastAccessed { get; set; }

        public XmlMetadataProxy SavedMetadata { get; set; }

        [XmlArrayItem("Attachment")]
        public List<SessionAttachmentInfo> Attachments { get; set; } = new List<SessionAttachmentInfo>();
    }

    public class SessionAttachmentInfo : ISessionAttachment
    {
        [XmlAttribute]
        public Guid Id { get; set; }

        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public long Length { get; set; }
    }
}
