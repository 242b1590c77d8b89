/*
 * Groups the upload request model with the preprocessing and processing wrappers and their running
 * and error counters. The upload model is itself a MediatR request answered with an ItemDetail, so
 * it can be sent straight to the mediator.
 */
using PriraTor.WebApps.API.Contracts.Shared.Metadata;
using MediatR;
using Newtonsoft.Json;

namespace WelroMex.API.Pages.Indexing.Models
{
    public class PostCreateUploadRequestModel : IRequest<ItemDetail>
    {
        public string Filename { get; set; }
        
        /// <summary>
        /// Target starts as an empty UploadTarget, so it is not null unless a caller sets it to
        /// null.
        /// </summary>
        public UploadTarget Target { get; set; } = new UploadTarget();
        
        public MetadataItemModel[] Metadata { get; set; }
    }

    public class ItemPreProcessing
    {
        public ItemPreProcessor[] Processors { get; set; }
    }

    public class PreProcessingSummary
    {
        public int Running { get; set; }
        public int Errors { get; set; }
    }

    public class ItemProcessing
    {
        public ItemProcessor[] Processors { get; set; }
    }

    public class ProcessingSummary
    {
        public int Running { get; set; }
        public int Errors { get; set; }
    }
}
