/*
 * Handles a form submission from start to finish. Field results are parsed into metadata, and
 * uploaded files from the session directory and signature images are packed into a bundle.
 * Configured artefacts such as a PDF are generated into that bundle, the bundle is sent to each
 * configured output, and then a MediatR notification is published. Handle runs these steps in a
 * fixed order, and they share state through instance fields (_page, _metadata, _attachments,
 * _bundle) rather than parameters, so each step depends on the ones before it. The handler keeps
 * the bundle and disposes it in Dispose.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Abstractions;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PriraTor.WebApps.Core.Metadata;
using PriraTor.WebApps.FileSource;
using WelroMex.Interfaces.Services;
using WelroMex.Models.Settings.AppPages;
using WelroMex.Models.Settings.Fields;
using WelroMex.New_Business.Commands.Pages.DFA;
using WelroMex.New_Business.Commands.Pages.Shared.Bundle;
using WelroMex.New_Business.Commands.Pages.Shared.Process;
using WelroMex.New_Business.Forms.Fields;
using WelroMex.New_Business.Forms.Fields.Results;
using WelroMex.New_Business.Helpers.Path;
using WelroMex.New_Business.Metadata.Values;
using WelroMex.New_Business.Types.Form.Bundle;
using MediatR;
using Serilog;

namespace WelroMex.New_Business.Pages.DFA.Commands
{
    /// <summary>
    /// Per-submission state lives in fields, so one instance must not process two submissions
    /// concurrently.
    /// </summary>
    public class SubmitFormCommandHandler : IRequestHandler<SubmitFormCommand, SubmitFormResponse>, IDisposable
    {
        private readonly ILogger                                _logger;
        private readonly IMediator                              _mediator;
        private readonly IFieldResultConverter                  _resultConverter;
        private readonly IBundleGenerator                       _bundleGenerator;
        private readonly IFileSystem                            _filesystem;
        /// <summary>
        /// _bundle, _metadata, _page and _attachments are filled in by Handle and read by the
        /// private steps.
        /// </summary>
        private          IBundle                                _bundle;
        private          IMetadataCollection                    _metadata;
        private          IDFAPage                               _page;
        private          IEnumerable<DfaAttachment>             _attachments;
        private readonly IPathResolverHelper                    _pathHelper;
        private readonly IDfaOutputStrategy                     _outputStrategy;
        private          IFileSourceServiceLocator              _sourceServiceLocator;
        private          IBundleExporter                        _bundleExporter;
        private readonly IConfigurationService   _configuration;
        /// <summary>
        /// The factory builds the PDF generator; which generator it builds comes from the
        /// configuration's Type, not from this field.
        /// </summary>
        private readonly IOutputGeneratorFactory _dfaPdfOutputGenerator;

        public SubmitFormCommandHandler(ILogger logger,
                                        IMediator mediator,
                                        IFieldResultConverter resultConverter,
                                        IBundleGenerator bundleGenerator,
                                        IFileSystem filesystem,
                                        IPathResolverHelper pathHelper,
                                        IDfaOutputStrategy outputStrategy,
                                        IFileSourceServiceLocator sourceServiceLocator,
                                        IBundleExporter bundleExporter,
                                        IConfigurationService configuration,
                                        IOutputGeneratorFactory dfaPdfOutputGenerator)
        {
            _logger                 = logger;
            _mediator               = mediator;
            _resultConverter        = resultConverter;
            _bundleGenerator        = bundleGenerator;
            _filesystem             = filesystem;
            _pathHelper             = pathHelper;
            _outputStrategy         = outputStrategy;
            _sourceServiceLocator   = sourceServiceLocator;
            _bundleExporter         = bundleExporter;
            _configuration          = configuration;
            _dfaPdfOutputGenerator  = dfaPdfOutputGenerator;
        }

        public async Task<SubmitFormResponse> Handle(SubmitFormCommand message, CancellationToken ct)
        {
            _logger.Information("Started processing submission {submissionId} for page {pageId}", message.Action.SessionId, message.Page.Id);
            _logger.Debug("Processing form {@Form}", new { message.Action, Page = message.Page.Id});

            // _page must be set first, because metadata parsing, attachment lookup and bundle
            // creation all read it.
            _page = message.Page;
            _logger.Verbose("PageId {pageId} set from message", _page.Id);

            _metadata    = await GenerateMetadata(message.Metadata, ct);
            // GetAttachments is an iterator, so no file lookup happens yet. Its body runs when
            // GenerateBundle enumerates it, by which time _metadata is set.
            _attachments = GetAttachments(message.Action.SessionId);
            // Enumerating _attachments inside this call is where session-file lookups run and
            // where missing upload metadata throws.
            _bundle      = await GenerateBundle(ct);

            // Gets the raw field results, because signature images are taken from
            // SignatureFieldResult.Image rather than from the parsed metadata.
            await ResultPostProcessor(_bundle, message.Metadata);
            // Runs before Publish, so the outputs receive a bundle that already holds the
            // generated artefacts.
            await GenerateArtefacts(ct);
            await Publish(ct);
            // Subscribers are notified only after every output has completed without throwing.
            await NotifyAdded();

            _logger.Information("Form {formId} processed", _bundle.Info.Id);

            return new SubmitFormResponse(_bundle.Info.Id);
        }

        /// <summary>
        /// Yields one DfaAttachment per uploaded file found on disk. As an iterator, its body runs
        /// only when enumerated, and again on each new enumeration.
        /// </summary>
        private IEnumerable<DfaAttachment> GetAttachments(string sessionId)
        {
            _logger.Debug("Collecting attachments as-per upload fields");
            
            var uploadFields = _page.Fields.OfType<UploadField>().ToList();
            
            if (!uploadFields.Any())
            {
                _logger.Verbose("No upload fields found");
                yield break;
            }
            
            _logger.Verbose("Getting uploaded files from session directory {session}", sessionId);
            
            // The page's session root is resolved to a real path and created if missing; each
            // submission's files sit in a subfolder named after the session id.
            var sessionRootDirectory          = _filesystem.DirectoryInfo.FromDirectoryName(_pathHelper.Resolve(_page.SessionDirectory));
            if (!sessionRootDirectory.Exists)
            {
                _logger.Warning("Seems as if the session root directory does not exist.");
                sessionRootDirectory.Create();
            }
            var sessionDirectory = sessionRootDirectory.GetDirectories(sessionId).SingleOrDefault();

            // Without a session subfolder nothing is yielded. An error is logged only when some
            // upload field's metadata actually lists files.
            if (sessionDirectory is null)
            {
                if (_metadata.Values
                            .Where(m => uploadFields.Any(u => u.FieldName == m.Id))
                            .OfType<MultipleMetadataItem>()
                            .SelectMany(u => u.Values)
                            .Any())
                {
                    _logger.Error("Processed fields contain files, but temporary location does not exist");
                }
                yield break;
            }

            _logger.Debug("Found session directory {@directory}", sessionDirectory);

            foreach (var uploadField in _page.Fields.OfType<UploadField>())
            {
                _logger.Verbose("Processing upload field {field}", uploadField.FieldName);

                // Each upload field needs a MultipleMetadataItem with the same id. A missing or
                // differently typed item throws, and duplicate ids make SingleOrDefault throw.
                var uploadMetadata = (_metadata.Values.SingleOrDefault(item => item.Id == uploadField.FieldName) as MultipleMetadataItem)
                          ?? throw new InvalidOperationException($"No upload metadata found for field {uploadField.FieldName}");

                foreach (var uploadedFile in uploadMetadata.Values.Select((IMultipleMetadataItemValue v) => v.Value))
                {
                    _logger.Verbose("Found uploaded value {value}", uploadedFile);

                    // Files on disk are named '<value>-<suffix>', so the value 'a1b2' matches
                    // 'a1b2-scan.pdf'. Two matches throw; no match is skipped with a warning.
                    var file = sessionDirectory.GetFiles($"{uploadedFile}-*").SingleOrDefault();
                    if (file is null)
                    {
                        _logger.Warning("Failed to locate uploaded file {value}");
                        continue;
                    }
                    
                    _logger.Verbose("Collected attachment file {file}", file.FullName);

                    yield return new DfaAttachment(file);
                }
            }
        }

        private async Task NotifyAdded()
        {
            // Carries the page and the finished bundle to any notification handlers.
            var added = new DfaFormSubmittedNotification(_page, _bundle);
            await _mediator.Publish(added);
        }

        private async Task<IMetadataCollection> GenerateMetadata(IEnumerable<IFieldResult> results, CancellationToken ct)
        {
            // Materialised once, so logging and parsing do not enumerate the input twice.
            var fieldResults = results as IFieldResult[] ?? results.ToArray();
            
            _logger.Debug("Parsing field results from input form");
            _logger.Verbose("Processing form inputs {@input}", fieldResults);
            _logger.Verbose("Deserializing with {Type}", _resultConverter);
            var testResults = await _resultConverter.ParseFieldResults(fieldResults, _page, ct);
            _logger.Verbose("Field results parsed: {@results}", testResults);
            return testResults;
        }

        /// <summary>
        /// Turns each signature image into a bundle attachment and points the field's metadata at
        /// it; fieldResults is scanned once per signature field.
        /// </summary>
        private async Task ResultPostProcessor(IBundle bundle, IEnumerable<IFieldResult> fieldResults)
        {
            // Signature field data
            foreach (var field in _page.Fields)
            {
                if (field is SignatureField)
                {
                    // Fields with no result, with a different result type, or with a null image
                    // are skipped.
                    if (fieldResults.FirstOrDefault(r => r.Id == field.FieldName) is SignatureFieldResult sign && sign.Image != null)
                    {
                        // We have a signature, transform it to file
                        var metadata = bundle.Metadata.Values.FirstOrDefault(v => v.Id == field.FieldName) as SingleMetadataItem;

                        // A new GUID in 'N' format (32 hex digits, no hyphens) gives each
                        // signature its own attachment id.
                        var handle = bundle.Attachments.Create(new BasicAttachmentInfo
                        {
                            Id   = Guid.NewGuid().ToString("N"),
                            Name = "signature.png"
                        });
                        
                        using var ms = new MemoryStream(sign.Image);
                        await handle.ReadFrom(ms);
                        // The attachment is stored either way. Only when a SingleMetadataItem
                        // exists for the field is its value replaced by the attachment id and a
                        // filename attribute added.
                        if (metadata is not null)
                        {
                            metadata.Value = handle.Info.Id;
                            metadata.Attributes.Add(new MetaDataItemAttribute("filename", handle.Info.Name));  
                        }
                    }
                }
            }

        }

        private async Task GenerateArtefacts(CancellationToken ct)
        {
            _logger.Debug("Generating artefacts");
            _logger.Verbose("NOTE only PDF artefacts are supported at this time");
            // An unsupported artefact type throws here, before Publish, so the submission stops
            // before any output is written.
            foreach (var artefact in _page.OutputSettings.Artefacts)
            {
                switch (artefact)
                {
                    case PdfArtefactConfiguration pdfArtefact:
                        await GeneratePdfArtefact(pdfArtefact, ct);
                        break;
                    default: throw new ArgumentOutOfRangeException();
                }
            }
        }

        private async Task GeneratePdfArtefact(PdfArtefactConfiguration artefactConfiguration, CancellationToken ct)
        {
            _logger.Debug("Generating PDF artefact");
            _logger.Verbose("Writing generated pdf to bundle");
            // The artefact is named after the bundle id; bundle 'x7' yields 'x7.pdf'.
            var pdfHandle = _bundle.Artefacts.Create(new ArtefactInfo($"{_bundle.Info.Id}.pdf", "PriraTor Form PDF", "Form Pdf"));
            using (var ms = new MemoryStream())
            {
                // The page and the target stream travel inside the configuration, and its Type
                // picks the generator in the factory.
                var outputConfiguration = new PdfGeneratedOutputConfiguration(ms, _page)
                {
                    AttachmentPolicy = PdfGeneratedOutputConfiguration.AttachmentPolicyType.Filename
                };
                var generator = _dfaPdfOutputGenerator.Create(outputConfiguration);
                await generator.Generate(_bundle);
                // Writing leaves the position at the end; without this rewind, ReadFrom would copy
                // nothing.
                ms.Position = 0;
                await pdfHandle.ReadFrom(ms);
            }
            _logger.Verbose("PDF successfully writted to bundle");
        }

        private async Task Publish(CancellationToken ct)
        {
            // _outputStrategy is only logged here; the strategies actually used are built per
            // output below.
            _logger.Debug("Publishing as per configured output strategy {strategy}", _outputStrategy);
            foreach (var curOutput in _page.OutputSettings.Outputs)
            {
                // Unlike artefacts, unknown output kinds are skipped silently through continue.
                switch (curOutput)
                {
                    case FilesystemOutputConfiguration filesystem:
                        await OutputToFilesystem(filesystem, ct);
                        break;
                    case EmailOutputConfiguration email:
                        await OutputToEmail(email, ct);
                        break;
                    default: continue;
                }
            }
        }

        private async Task OutputToEmail(EmailOutputConfiguration email, CancellationToken ct)
        {
            // A new strategy is built for each configured output, so each one works with its own
            // settings.
            var outputStrategy = new EmailOutputStrategy(email, _configuration, _bundleExporter);
            await outputStrategy.OutputAsync(_bundle, _page, ct);
        }

        private async Task OutputToFilesystem(FilesystemOutputConfiguration filesystem, CancellationToken ct)
        {
            var outputStrategy = new FilesystemOutputStrategy(_bundleExporter, _sourceServiceLocator, filesystem, _pathHelper);
            await outputStrategy.OutputAsync(_bundle, _page, ct);
        }

        private async Task<IBundle> GenerateBundle(CancellationToken ct)
        {
            _logger.Debug("Creating basic bundle for further construction");

            // Storing the bundle in the field right away means Dispose releases it even if adding
            // an attachment later throws.
            _bundle = await _bundleGenerator.CreateBasicBundle(_metadata, _page);

            _logger.Verbose("Adding attachments to bundle {bundle}", _bundle);

            // This enumeration is what runs GetAttachments' body.
            foreach (var attachment in _attachments)
            {
                _logger.Verbose("Adding attachment {attachmentId}", attachment.Id);

                var handle = _bundle.Attachments.Create(new BasicAttachmentInfo
                {
                    Id   = attachment.Id,
                    Name = attachment.Filename
                });
                
                // Each file is buffered fully in memory, then rewound so ReadFrom starts at the
                // first byte.
                using (var ms = new MemoryStream())
                {
                    await attachment.CopyTo(ms, ct);

                    ms.Position = 0;
                    await handle.ReadFrom(ms);
                }
                
                // Searches all multi-value items for the value equal to the attachment id. A
                // repeated id makes SingleOrDefault throw; no match skips the attributes.
                var attachmentMetadata = _bundle.Metadata
                                                .Values
                                                .OfType<MultipleMetadataItem>()
                                                .SelectMany(v => v.Values)
                                                .SingleOrDefault(v => v.Value == attachment.Id);

                if (attachmentMetadata is not null)
                {
                    attachmentMetadata.Attributes.Add(new MetaDataItemAttribute("filename", attachment.Filename));
                    // The 'D' format writes plain digits, so a size of 2048 becomes '2048'.
                    attachmentMetadata.Attributes.Add(new MetaDataItemAttribute("filesize", attachment.Size.ToString("D")));
                }

                _logger.Verbose("Attachment data successfully copied");
            }

            return _bundle;
        }

        public void Dispose()
        {
            // Null-conditional because Handle may never have reached bundle creation.
            _bundle?.Dispose();
        }
    }
}
