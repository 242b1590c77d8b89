/*
 * A request for the model that drives one upload page, answered with a MainUploadModel.
 */
using MediatR;
using Newtonsoft.Json;

namespace WelroMex.MVC.Pages.Upload.Requests
{
    public class GetUploadFilesRequest : IRequest<WelroMex.Models.FUA.MainUploadModel>
    {
        public string PageId { get; }
        public GetUploadFilesRequest(string pageId)
        {
            PageId = pageId;
        }
    }
}
