/*
 * One processing item with its own id, the id of the processed item, name, processor status and
 * stages, each stage holding its own id, name and status. Started and Finished are nullable so
 * they can be left unset.
 */
using System;
using PriraTor.WebApps.Indexing.Domain.Processor;

namespace WelroMex.MVC.Models.Indexing
{
    public class ProcessingSummaryItemModel
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public DateTimeOffset? Started { get; set; }
        public DateTimeOffset? Finished { get; set; }
        public ProcessingSummaryItemStageModel[] Stages { get; set; }
        public Guid ItemId { get; set; }
        public ProcessorStatus Status { get; set; }
    }

    public class ProcessingSummaryItemStageModel
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public StageStatus Status { get; set; }
    }
}
