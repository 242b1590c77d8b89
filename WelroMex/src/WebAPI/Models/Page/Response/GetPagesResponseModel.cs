/*
 * Response listing pages, each with a type, name and id.
 */
using System.Collections.Generic;
using WelroMex.WebAPI.Models.Page.Shared;

namespace WelroMex.WebAPI.Models.Page.Response
{
    public class GetPagesResponseModel
    {
        public IEnumerable<PageModel> Pages { get; set; }
    }
}
