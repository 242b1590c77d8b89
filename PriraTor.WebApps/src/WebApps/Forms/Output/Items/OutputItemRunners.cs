/*
 * Writes the parts of a submission bundle into an output folder, with one runner for each kind of
 * output item. All writes go through OutputFiles, which creates the folder, reduces each name to a
 * plain file name and overwrites any file of the same name. The artefact runner filters the
 * artefacts by type and may name them from a template built over the metadata. A name produced by
 * two items, or twice by one item, keeps only the last content written.
 */
using System;
using System.IO;
using System.IO.Abstractions;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PriraTor.WebApps.Administration.Infrastructure.Models.Pages.Forms;
using PriraTor.WebApps.Bundle;
using PriraTor.WebApps.FileManagement.Bundle;
using PriraTor.WebApps.Metadata;
using PriraTor.WebApps.Metadata.Serialization.Xml;
using PriraTor.WebApps.Util.Filter;
using PriraTor.WebApps.Util.Filter.Runtime;

namespace PriraTor.WebApps.Forms.Output.Items
{
    /// <summary>
    /// Writes metadata.xml, and history.xml and info.xml when asked for.
    /// </summary>
    public class MetadataOutputItemRunner : OutputItemRunner<MetadataOutputItem>
    {
        private readonly XmlMetadataReader _metadata = new XmlMetadataReader();
        private readonly XmlHistoryReader _history = new XmlHistoryReader();
        private readonly XmlBundleInfoReader _info = new XmlBundleInfoReader();

        public override Task Run(DirectoryInfoBase outputDirectory, MetadataOutputItem itemType, IBundle submission, CancellationToken cancellationToken)
        {
            // metadata.xml is always written, while history.xml and info.xml are written only when
            // the item asks for them.
            OutputFiles.Write(outputDirectory, "metadata.xml", stream => _metadata.Write(submission.Metadata, stream));
            if (itemType.History)
                OutputFiles.Write(outputDirectory, "history.xml", stream => _history.Write(new HistoryEventCollection(submission.History), stream));
            if (itemType.Info)
                OutputFiles.Write(outputDirectory, "info.xml", stream => _info.Write(submission.Info, stream));
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// Writes the artefacts of the listed types (all of them when none is listed), under the item's
    /// attachment name when it has one; the attachments and a metadata file beside each artefact when
    /// asked for.
    /// </summary>
    public class ArtefactOutputItemRunner : OutputItemRunner<ArtefactOutputItem>
    {
        private readonly XmlMetadataReader _metadata = new XmlMetadataReader();

        public override async Task Run(DirectoryInfoBase outputDirectory, ArtefactOutputItem itemType, IBundle submission, CancellationToken cancellationToken)
        {
            var artefacts = submission.Artefacts
                .Where(a => itemType.Artefacts == null || itemType.Artefacts.Length == 0 || itemType.Artefacts.Contains(a.Info.Type))
                .ToList();

            foreach (var artefact in artefacts)
            {
                // The count of selected artefacts decides whether templated names get an id suffix
                // to keep them apart.
                var name = await artefactName(itemType, artefact, submission, artefacts.Count);
                using (var content = artefact.Open())
                    await OutputFiles.Copy(outputDirectory, name, content, cancellationToken);
                // A null setting counts as off. The file name reuses the artefact's name with .xml
                // in place of its extension, so "form.pdf" gives "form.xml", and every such file
                // holds the same bundle metadata.
                if (itemType.AttachmentMetadata?.Value == true)
                    OutputFiles.Write(outputDirectory, Path.GetFileNameWithoutExtension(name) + ".xml", stream => _metadata.Write(submission.Metadata, stream));
            }

            // Attachments are copied after the artefacts, so an attachment with the same name
            // replaces an artefact.
            if (!itemType.Attachments)
                return;
            foreach (var attachment in submission.Attachments)
            {
                using (var content = attachment.Open())
                    await OutputFiles.Copy(outputDirectory, attachment.Info.Name, content, cancellationToken);
            }
        }

        private static async Task<string> artefactName(ArtefactOutputItem item, IArtefact artefact, IBundle submission, int count)
        {
            if (string.IsNullOrWhiteSpace(item.AttachmentName))
                return artefact.Info.Name;

            var name = await new FilterHelper(new FilterContextBuilderFactory().Default().AddMetadata(submission.Metadata).Build()).Process(item.AttachmentName);
            if (count > 1)
                name = $"{Path.GetFileNameWithoutExtension(name)}-{artefact.Info.Id}{Path.GetExtension(name)}";
            // A name without an extension takes the artefact's own, so "report" becomes
            // "report.pdf".
            return string.IsNullOrEmpty(Path.GetExtension(name)) ? name + Path.GetExtension(artefact.Info.Name) : name;
        }
    }

    /// <summary>
    /// Writes the files attached to the form.
    /// </summary>
    public class BundleOutputItemRunner : OutputItemRunner<BundleOutputItem>
    {
        public override async Task Run(DirectoryInfoBase outputDirectory, BundleOutputItem itemType, IBundle submission, CancellationToken cancellationToken)
        {
            foreach (var attachment in submission.Attachments)
            {
                using (var content = attachment.Open())
                    await OutputFiles.Copy(outputDirectory, attachment.Info.Name, content, cancellationToken);
            }
        }
    }

    internal static class OutputFiles
    {
        /// <summary>
        /// The name without the characters a file name may not hold; "file" when nothing is left.
        /// </summary>
        public static string SafeName(string name)
        {
            // GetFileName drops any folder part, so "../x.pdf" becomes "x.pdf". Invalid file-name
            // characters are then removed and the result is trimmed.
            var safe = new string((Path.GetFileName(name ?? "") ?? "").Where(c => !Path.GetInvalidFileNameChars().Contains(c)).ToArray()).Trim();
            // Every name that ends up empty becomes "file", so several such names overwrite one
            // another.
            return safe.Length == 0 ? "file" : safe;
        }

        public static void Write(DirectoryInfoBase directory, string name, Action<Stream> write)
        {
            directory.Create();
            // File.Create replaces any file already at that name.
            using (var stream = directory.FileSystem.File.Create(directory.FileSystem.Path.Combine(directory.FullName, SafeName(name))))
                write(stream);
        }

        public static async Task Copy(DirectoryInfoBase directory, string name, Stream content, CancellationToken cancellationToken)
        {
            directory.Create();
            using (var stream = directory.FileSystem.File.Create(directory.FileSystem.Path.Combine(directory.FullName, SafeName(name))))
                await content.CopyToAsync(stream, 81920, cancellationToken);
        }
    }
}
