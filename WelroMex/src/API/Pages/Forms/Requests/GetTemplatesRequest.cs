/*
 * MediatR request for the TemplateSummary array of the page whose id it carries.
 */
using WelroMex.API.Pages.Forms.Models;
using MediatR;

namespace WelroMex.API.Pages.Forms.Requests
{
    public class GetTemplatesRequest : IRequest<TemplateSummary[]>
    {
        public string PageId { get; }
        
        public GetTemplatesRequest(string pageId)
        {
            PageId = pageId;
        }
    }
}
