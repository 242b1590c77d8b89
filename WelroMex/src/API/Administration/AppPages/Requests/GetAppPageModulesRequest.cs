/*
 * Empty mediator message whose handler replies with a list of ModuleModel entries.
 */
using System.Collections.Generic;
using System.Web.SessionState;
using MediatR;
using WelroMex.API.Administration.License.Models;

namespace WelroMex.API.Administration.AppPages.Requests
{
    public class GetAppPageModulesRequest:IRequest<List<ModuleModel>>
    {
        public GetAppPageModulesRequest()
        {
        }
    }
}
