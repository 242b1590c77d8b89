/*
 * Configures AutoMapper conversions from the indexing read-model DTOs and the file-management and
 * metadata types into the API's item models. An ItemDto becomes an ItemDetail. Its PreProcessing
 * and Processing members are built by handing the whole DTO to the ItemDto-to-ItemPreProcessing
 * and ItemDto-to-ItemProcessing maps, which then map the processor lists through the processor and
 * stage maps. Claims are kept only while recent. NodaTime instants become DateTimeOffset through
 * the registered converter, and a private helper reduces a processor's stage statuses to one
 * status.
 */
using System;
using System.Linq;
using AutoMapper;
using PriraTor.WebApps.Indexing.Domain.Processor;
using PriraTor.WebApps.Indexing.ReadModel;
using WelroMex.API.Shared.Files.Models;

namespace WelroMex.API.Pages.Indexing.Models
{
    internal class IndexingListProfile : Profile
    {
        public IndexingListProfile()
        {
            CreateMap<ItemDto, ItemDetail>()
                .ForMember(detail => detail.File, expression =>
                {
                    // Only the file Id is copied; the other FileInformation members keep their
                    // defaults.
                    expression.MapFrom(dto => new FileInformation
                    {
                        Id = dto.File.Id
                    });
                })
                .ForMember(detail => detail.PreProcessing, expression =>
                {
                    // The whole DTO is the source, so the ItemDto-to-ItemPreProcessing map below
                    // picks out PreProcessors; Processing does the same for Processors.
                    expression.MapFrom(i => i);
                })
                .ForMember(detail => detail.Processing, expression =>
                {
                    expression.MapFrom(i => i);
                })
                .ForMember(detail => detail.Claim, expression =>
                {
                    // A claim counts only if its timestamp is later than fifteen minutes before
                    // the current UTC time. For example, a claim made 10 minutes ago is mapped
                    // through the ClaimedDto map, while one made 20 minutes ago, or no claim at
                    // all, sets Claim to null and replaces ItemDetail's default instance.
                    expression.MapFrom((dto, detail, claim, ctx) => dto.Claimed != null && dto.Claimed.Timestamp > DateTimeOffset.UtcNow - TimeSpan.FromMinutes(15)
                        ? ctx.Mapper.Map<Claim>(dto.Claimed)
                        : null);
                });

            CreateMap<NodaTime.Instant, DateTimeOffset>()
                .ConvertUsing(instant => instant.ToDateTimeOffset());

            // Name and Size are read from the wrapped Subject. History, metadata and thumbnail are
            // left unset.
            CreateMap<PriraTor.WebApps.FileManagement.IFile, FileInformation>()
                .ForMember(information => information.History, expression => expression.Ignore())
                .ForMember(information => information.Metadata, expression => expression.Ignore())
                .ForMember(information => information.Name, expression => expression.MapFrom(file => file.Subject.Name))
                .ForMember(information => information.Size, expression =>
                    expression.MapFrom(file => file.Subject.File.Info.Length))
                .ForMember(information => information.Thumbnail, expression => expression.Ignore());

            CreateMap<PriraTor.WebApps.Metadata.IHistoryEvent, HistoryEvent>()
                .ForMember(e => e.Metadata, expression => expression.MapFrom(e => e.Metadata.AsEnumerable()));

            // CanClaim is always true and Exclusive always false, whatever the DTO holds; UserId
            // becomes User.
            CreateMap<ClaimedDto, Claim>()
                .ForMember(claim => claim.CanClaim, expression => expression.MapFrom(dto => true))
                .ForMember(claim => claim.Exclusive, expression => expression.MapFrom(dto => false))
                .ForMember(claim => claim.User, expression => expression.MapFrom(dto => dto.UserId))
                .ForMember(claim => claim.Timestamp, expression => expression.MapFrom(dto => dto.Timestamp));

            CreateMap<ItemDto, ItemPreProcessing>()
                .ForMember(processing => processing.Processors, expression => expression.MapFrom(dto => dto.PreProcessors));

            CreateMap<ItemDto, ItemProcessing>()
                .ForMember(processing => processing.Processors, expression => expression.MapFrom(dto => dto.Processors));

            CreateMap<PreProcessorDto, ItemPreProcessor>()
                .ForMember(processor => processor.Parent, expression => expression.MapFrom((dto, processor) =>
                {
                    // Null-conditional steps through Parent, Stage, PreProcessor and Item mean any
                    // missing link gives no parent instead of throwing.
                    var parentPreProcessor = dto.Parent?.Stage?.PreProcessor?.Item;

                    if (parentPreProcessor == null)
                        return null;

                    // Builds a stub holding only the parent's Id and its file's Name and Id; every
                    // other member keeps ItemDetail's defaults.
                    return new ItemDetail
                    {
                        Id = parentPreProcessor.Id,
                        File = new FileInformation
                        {
                            Name = parentPreProcessor.File.Name,
                            Id = parentPreProcessor.File.Id
                        }
                    };
                }));

            // Flattens every job's child list and takes each child's Item, so two jobs with three
            // children each give six items.
            CreateMap<PreProcessorStageDto, ItemPreProcessorStage>()
                .ForMember(stage => stage.Children, expression => expression.MapFrom(dto => dto.Jobs
                    .SelectMany(j => j.Children)
                    .Select(processorDto => processorDto.Item)));

            // Item is ignored, so it stays unset on the result.
            CreateMap<PriraTor.WebApps.Indexing.ReadModel.ProcessorDto, ItemProcessor>()
                .ForMember(processor => processor.Status, expression => expression.MapFrom(dto => dto.Status))
                .ForMember(processor => processor.Item, expression => expression.Ignore());

            CreateMap<PriraTor.WebApps.Indexing.ReadModel.ProcessorStageDto, ItemProcessorStage>();
        }

        /// <summary>
        /// Set the status of the Item to the maximum status depending on the last view of data we have.
        /// </summary>
        private ProcessorStatus implicitStatusMap(PriraTor.WebApps.Indexing.ReadModel.ProcessorDto processor)
        {
            // Statuses are checked in priority order, so Failed outranks Running, then Queued,
            // then Pending. For example, stages Queued and Running give Processing. Running maps
            // to Processing and Pending to Paused. No stages, or none in these statuses, gives
            // Unknown.
            var stages = processor.Stages;

            if (stages.Any(i => i.Status == StageStatus.Failed))
                return ProcessorStatus.Failed;

            if (stages.Any(i => i.Status == StageStatus.Running))
                return ProcessorStatus.Processing;

            if (stages.Any(i => i.Status == StageStatus.Queued))
                return ProcessorStatus.Queued;

            if (stages.Any(i => i.Status == StageStatus.Pending))
                return ProcessorStatus.Paused;

            return ProcessorStatus.Unknown;
        }
    }
}
