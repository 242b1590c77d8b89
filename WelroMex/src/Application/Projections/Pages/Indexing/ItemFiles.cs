/*
 * Adapts bundle artefacts, attachments and a subject file to one item file shape: a type tag, a
 * Guid id, a name and a way to open the content. It also holds a plain settable queue. The
 * artefact and attachment ids are parsed from their string ids on every read, so reading Id throws
 * when the stored id is not a Guid.
 */
using System;
using System.IO;
using PriraTor.WebApps.Bundle;
using PriraTor.WebApps.Common;
using PriraTor.WebApps.Indexing.Domain.Item;
using PriraTor.WebApps.Indexing.Domain.Queue;
using WelroMex.Shared;

namespace WelroMex.Application.Projections.Pages.Indexing {
    internal class ArtefactFile : IItemFile {
        private readonly IArtefact _artefact;

        public ArtefactFile(IArtefact artefact) {
            _artefact = artefact;
        }

        /// <summary>
        /// The preview type becomes "preview", the thumbnail type gives null, and any other type
        /// becomes "artefact".
        /// </summary>
        public string Type => Artefact();

        public Guid Id => Guid.Parse(_artefact.Info.Id);

        public string Name => _artefact.Info.Name;
        public Stream Open() => _artefact.Open();

        private string Artefact() {
            switch (_artefact.Info.Type) {
                case "http://ewa.example/bundle/artefacts/type/preview":
                    return "preview";
                case "http://ewa.example/bundle/artefacts/type/thumbnail":
                    return null;
            }

            return "artefact";
        }
    }

    internal class AttachmentFile : IItemFile {
        private readonly IAttachment _attachment;

        public AttachmentFile(IAttachment attachment) {
            _attachment = attachment;
        }

        public string Type => "attachment";
        public Guid Id => Guid.Parse(_attachment.Info.Id);
        public string Name => _attachment.Info.Name;
        public Stream Open() => _attachment.Open();
    }

    internal class SubjectFile : IItemFile {
        private readonly ISubjectFile _fileSubject;

        /// <summary>
        /// The subject file has no id of its own, so the caller supplies it.
        /// </summary>
        public SubjectFile(ISubjectFile fileSubject, Guid id) {
            _fileSubject = fileSubject;
            Id = id;
        }

        public string Type => "subject";
        public Guid Id { get; }
        public string Name => _fileSubject.Name;
        public Stream Open() => _fileSubject.Open();
    }

    internal class Queue : IQueue {
        public Guid Id { get; set; }
        public System.Collections.Generic.IEnumerable<IItem> Items { get; set; }
        public string Name { get; set; }
        public Guid TypeId { get; set; }
    }
}
