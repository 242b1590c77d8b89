/*
 * Response to creating an upload, carrying only the new upload's id, which is set within this
 * assembly.
 */
using WelroMex.Integrations;
using WelroMex.WebAPI.Models.Page.Request;
using MediatR;

namespace WelroMex.WebAPI.Models.Pages.RIA.Response
{
    public class PostCreateUploadResponseModel
    {
        public string Id { get; internal set; }
    }
}
