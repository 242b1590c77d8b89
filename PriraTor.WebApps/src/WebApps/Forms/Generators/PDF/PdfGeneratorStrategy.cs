/*
 * Renders the form's PDF into memory, using the page and bundle from the context and the two flags
 * from the generator. It then adds the bytes to the bundle as a GeneratedArtefact with a new id,
 * the name form.pdf and the generator's type id.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using PriraTor.WebApps.Bundle;
using PriraTor.WebApps.Forms.Output;

namespace PriraTor.WebApps.Forms.Generators.PDF
{
    /// <summary>
    /// Generates the PDF of the submitted form as an artefact of its bundle, typed by the generator's
    /// type id.
    /// </summary>
    public class PdfGeneratorStrategy : IGeneratorStrategy
    {
        private readonly PdfGenerator _generator;

        public PdfGeneratorStrategy(PdfGenerator generator)
        {
            _generator = generator;
        }

        public async Task Generate(IGenerator generator, OutputStrategyContext context)
        {
            // A generator that is not an IPdfGenerator throws InvalidCastException here.
            var pdf = (IPdfGenerator)generator;
            using (var content = new MemoryStream())
            {
                await _generator.RenderForm(context.Bundle, context.Page, content, pdf.AttachmentAppendix, pdf.IncludeUnmatchedMetadata);
                // ToArray copies the bytes, so the artefact outlives the disposed stream. Each
                // call gets a new id, so repeated runs add separate artefacts that are all named
                // form.pdf.
                context.Bundle.AddArtefact(new GeneratedArtefact(Guid.NewGuid().ToString("D"), "form.pdf", generator.TypeId, content.ToArray()));
            }
        }
    }

    /// <summary>
    /// An artefact generated in memory during a submission.
    /// </summary>
    public class GeneratedArtefact : IArtefact, IArtefactInfo
    {
        private readonly byte[] _content;

        public GeneratedArtefact(string id, string name, string type, byte[] content)
        {
            Id = id;
            Name = name;
            Type = type;
            _content = content;
        }

        public IArtefactInfo Info => this;

        public string Id { get; }

        public string Name { get; }

        public string Type { get; }

        public long Length => _content.LongLength;

        /// <summary>
        /// Each call returns a new read-only stream over the same array, so the artefact can be
        /// read any number of times.
        /// </summary>
        public Stream Open() => new MemoryStream(_content, false);
    }
}
