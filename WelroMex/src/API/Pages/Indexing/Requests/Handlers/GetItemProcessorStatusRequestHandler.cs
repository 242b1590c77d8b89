/*
 * Reports the status of a set of processors, keyed by the ids the request lists. Processors are
 * loaded in one untracked query with their stages, item and item file, then mapped to status
 * models. The item name of each model is then replaced by the subject name of its file, fetched
 * from file storage in a single batch call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AutoMapper;
using PriraTor.WebApps.FileManagement;
using PriraTor.WebApps.Indexing.ReadModel;
using PriraTor.WebApps.Metadata.Serialization.Mapping;
using PriraTor.WebApps.Util.Enumerable;
using WelroMex.API.Pages.Indexing.Models;
using MediatR;
using Microsoft.EntityFrameworkCore;
using Serilog;

namespace WelroMex.API.Pages.Indexing.Requests.Handlers
{
    public class GetItemProcessorStatusRequestHandler : IRequestHandler<GetItemProcessorStatusRequest, Dictionary<Guid, ItemProcessorStatusModel>>
    {
        private readonly IndexingReadContext _readModel;
        private readonly IFileStorageRepository _fileStorageRepository;
        private readonly ILogger _logger = Log.ForContext<GetItemProcessorStatusRequestHandler>();
        
        private static readonly IMapper Mapper = createMapper();

        public GetItemProcessorStatusRequestHandler(IndexingReadContext readModel, IFileStorageRepository fileStorageRepository)
        {
            _readModel = readModel;
            _fileStorageRepository = fileStorageRepository;
        }

        public async Task<Dictionary<Guid, ItemProcessorStatusModel>> Handle(GetItemProcessorStatusRequest request, CancellationToken cancellationToken)
        {
            // Rows are read without change tracking; requested ids with no row simply produce no
            // processor.
            var processors = await _readModel.Processors.Include(dto => dto.Stages).Include(dto => dto.Item)
                .ThenInclude(dto => dto.File).Where(dto => request.Processors.Contains(dto.Id))
                .AsNoTracking().ToListAsync(cancellationToken);

            // One entry per requested id, so duplicate ids make ToDictionary throw. Example: ids A
            // and B with only A stored give A with its mapped model and B with the mapper's result
            // for no processor.
            var @return = request.Processors.ToDictionary(guid => guid,guid =>
                Mapper.Map<ItemProcessorStatusModel>(
                    processors.FirstOrDefault(dto => dto.Id == guid)));

            // Processors without an item or file are skipped, so storage is asked only for
            // existing file ids.
            var files = (await _fileStorageRepository.Get(processors.Select(dto => dto.Item?.File?.Id).NonNull().Select(guid => guid!.Value).ToArray(),
                null, cancellationToken)).ToList();
            
            foreach (var item in @return)
            {
                // Ids with no loaded processor are skipped with a debug log.
                var processor = processors.FirstOrDefault(a => a.Id == item.Key);
                if (processor == null)
                {
                    _logger.Debug("Processor not found. Skipping file name");
                    continue;
                }

                var file = files.FirstOrDefault(f => f.Id == processor.Item?.File?.Id);
                // Nothing to rename when the mapper produced no item summary.
                if (item.Value.Item == null)
                {
                    continue;
                }
                // Overrides the name mapped from the item's file; a file absent from storage gives
                // the placeholder.
                item.Value.Item.Name = file?.Subject.Name ?? "(no name)";
            }
            
            return @return;
        }

        /// <summary>
        /// Built once per class. The processor converter returns null for a null processor and
        /// otherwise composes the item summary and processor maps through the context mapper.
        /// </summary>
        private static IMapper createMapper()
        {
            return new MapperConfiguration(cfg =>
            {
                cfg.CreateMap<ProcessorDto, ItemProcessorStatusModel>()
                    .ConvertUsing((dto, _, ctx) =>
                    {
                        return dto != null ? new ItemProcessorStatusModel
                        {
                            Item = ctx.Mapper.Map<ItemSummary>(dto.Item),
                            Processor = ctx.Mapper.Map<ItemProcessor>(dto)
                        } : null!;
                    });

                // Lets Guid members map onto string members.
                cfg.CreateMap<Guid, string>().ConvertUsing(guid => guid.ToString());

                cfg.CreateMap<ItemDto, ItemSummary>().ForMember(summary => summary.Name,
                    expression => expression.MapFrom(dto => dto.File.Name));

                cfg.AddProfile<MetadataProfile>();
                cfg.AddProfile<ThumbnailProfile>();
                cfg.AddProfile<IndexingListProfile>();
            }).CreateMapper();
        }
    }
}
