/*
 * Empty mediator message whose handler replies with the app pages as an AppPageModel list.
 */
using WelroMex.API.Administration.AppPages.Models;
using MediatR;
using System.Collections.Generic;

namespace WelroMex.API.Administration.AppPages.Requests
{
    public class GetAppPagesRequest:IRequest<List<AppPageModel>>
    {
        public GetAppPagesRequest()
        {

        }
    }         
}
