/*
 * Concatenates the PDF contents of several indexed items into one target item's file. Item ids are
 * resolved to file ids through the indexing read model, and those files are loaded from the
 * storage repository. The PDF subjects are joined into a temporary stream that then overwrites the
 * target's subject. The repository is committed, and a merge command is sent for the non-target
 * items. Items whose subject is not a PDF by extension are left out of the concatenation.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Aspose.Pdf.Facades;
using PriraTor.WebApps.FileManagement;
using PriraTor.WebApps.Indexing.Domain.Commands;
using PriraTor.WebApps.Indexing.Domain.Item;
using PriraTor.WebApps.Indexing.ReadModel;
using PriraTor.WebApps.Indexing.Services;
using PriraTor.WebApps.Metadata;
using PriraTor.WebApps.Metadata.Values;
using Microsoft.EntityFrameworkCore;
using IFileSystem = System.IO.Abstractions.IFileSystem;

namespace WelroMex.Pages.RIA
{
    public class MergeService : IMergeService
    {
        private readonly IndexingReadContext _read;
        private readonly IFileStorageRepository _fileRepository;
        private readonly IFileSystem _filesystem;
        private readonly MediatR.IMediator _mediator;

        public MergeService(
            IndexingReadContext read,
            IFileStorageRepository fileRepository,
            IFileSystem filesystem,
            MediatR.IMediator mediator)
        {
            _read = read;
            _fileRepository = fileRepository;
            _filesystem = filesystem;
            _mediator = mediator;
        }

        public async Task Merge(Guid targetId, Guid[] items)
        {
            var pdfList = new List<Stream>();
            var pdfEditor = new PdfFileEditor();

            // Adding the target and applying Distinct means it is looked up once, even if it also
            // appears in items. The sequence is lazy and is re-evaluated by every later use.
            var allIds = items.Concat(new[] { targetId }).Distinct();

            var fileIdsByItemId = await _read.Items
                .Where(dto=> allIds.Any(id=>id == dto.Id))
                .Select(dto => new { itemId = dto.Id, fileId = dto.File.Id })
                .ToDictionaryAsync(arg => arg.itemId, arg => arg.fileId);

            var files = (await _fileRepository.Get(fileIdsByItemId.Values.ToArray(), new FileDetailInclusions { History = false }))
                .ToDictionary(@file => @file.Id, @file => @file);

            // Pairs each item id with its loaded file. The indexer throws if the repository did
            // not return a file for one of the ids.
            var itemFiles = fileIdsByItemId
                .ToDictionary(pair => pair.Key, pair => files[pair.Value]);

            // An id absent from the read model has no dictionary entry. For example, with items
            // {A, B} and target T, an unknown B makes this throw before any file is touched.
            if (!allIds.All(guid => fileIdsByItemId.ContainsKey(guid)))
            {
                throw new InvalidOperationException("One or more provided item id's does noe exist");
            }
            
            var targetFile = _fileRepository.Get(fileIdsByItemId[targetId]);
            // The target's metadata is deep-copied here and reassigned after the merge, so the
            // target ends with its pre-merge metadata.
            var metadata = targetFile.Metadata.CloneDeep();

            // This sets the concatenation order. With target T and items [A, B], the order is T,
            // A, B. With items [A, T, B], the given order is kept, so it is A, T, B.
            foreach (var id in items.Any(i => i == targetId) ? items : new[] { targetId }.Concat(items))
            {
                var file = itemFiles[id];
                // The content type is inferred only from the subject's file extension, taking the
                // first MIME type the map returns.
                if (MimeTypeMap.List.MimeTypeMap.GetMimeType(Path.GetExtension(file.Subject?.Name)).FirstOrDefault() == "application/pdf")
                {
                    file.Metadata.Merge(targetFile.Metadata);
                    pdfList.Add(file.Subject.Open());
                }
            }
            
            // The temporary file uses DeleteOnClose, so it is removed when this block ends, after
            // its contents are copied to the target.
            using (var targetStream = _filesystem.FileStream.Create(_filesystem.Path.GetTempFileName(), FileMode.Truncate, FileAccess.ReadWrite, FileShare.None, 4096, FileOptions.DeleteOnClose))
            {
                try
                {
                    pdfEditor.Concatenate(pdfList.ToArray(), targetStream);
                }
                finally
                {
                    // The opened source streams are disposed even if concatenation throws.
                    foreach (var pdf in pdfList)
                    {
                        pdf.Dispose();
                    }
                }

                // The stream is rewound so the copy starts at the first byte of the merged PDF.
                targetStream.Position = 0;
                // The target subject is recreated under its current name before the merged bytes
                // are written into it.
                await targetFile.Subject.Create(targetFile.Subject.Name, true);

                using (var stream = targetFile.Subject.Open())
                {
                    await targetStream.CopyToAsync(stream);
                }
            }

            targetFile.Metadata = metadata;
            await _fileRepository.Commit();
            
            // Except drops the target id, so the command lists only the items merged into it.
            await _mediator.Send(new MergeItemCommand(targetId, items.Except(new[]{targetId})));
        }
    }
}
