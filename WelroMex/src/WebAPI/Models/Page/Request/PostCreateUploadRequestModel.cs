/*
 * MediatR request describing an upload to create, with its file name, page, queue and metadata
 * items, and answered by a PostCreateUploadResponseModel.
 */
using WelroMex.WebAPI.Models.Pages.RIA.Response;
using MediatR;

namespace WelroMex.WebAPI.Models.Page.Request
{
    public class PostCreateUploadRequestModel : IRequest<PostCreateUploadResponseModel>
    {
        public string Filename { get; set; }
        public string PageId { get; set; }
        public string QueueId { get; set; }
        public MetadataItemModel[] Metadata { get; set; }
    }

    public class MetadataItemModel
    {
    }
}
