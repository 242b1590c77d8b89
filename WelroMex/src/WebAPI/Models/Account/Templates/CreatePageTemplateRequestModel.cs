/*
 * MediatR request to create a page template from a page id and a name. Its handler answers with
 * the new template's id and the page id, both serialized under camelCase JSON names.
 */
using MediatR;
using Newtonsoft.Json;

namespace WelroMex.WebAPI.Models.Account.Templates
{
    public class CreatePageTemplateRequestModel : IRequest<CreatePageTemplateResponseModel>
    {
        [JsonProperty("pageId")]
        public string PageId { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }
    }

    public class CreatePageTemplateResponseModel
    {
        [JsonProperty("pageId")]
        public string PageId { get; set; }

        [JsonProperty("id")]
        public string Id { get; set; }
    }
}
