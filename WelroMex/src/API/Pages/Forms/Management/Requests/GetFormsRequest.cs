/*
 * Pairs a page id with the query-string parameters bound for the form listing, both read-only once
 * the request is built.
 */
using WelroMex.API.Pages.Forms.Management.Models;

namespace WelroMex.API.Pages.Forms.Management.Requests
{
    public class GetFormsRequest : ApiRequest<GetFormsResponse>
    {
        public string PageId { get; }
        public FormQueryParameters Query { get; }

        public GetFormsRequest(string pageId, FormQueryParameters query)
        {
            PageId = pageId;
            Query = query;
        }
    }
}
