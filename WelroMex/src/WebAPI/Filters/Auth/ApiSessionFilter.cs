/*
 * An Autofac action filter that receives the session service. Its before-action and after-action
 * hooks each return an already completed task, so the action runs and its response passes through
 * unchanged.
 */
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http.Controllers;
using System.Web.Http.Filters;
using Autofac.Integration.WebApi;
using WelroMex.Session;

namespace WelroMex.WebAPI.Filters.Auth
{
    public class ApiSessionFilter : IAutofacActionFilter
    {
        private readonly ISessionService _sessionService;

        public ApiSessionFilter(ISessionService sessionService)
        {
            _sessionService = sessionService;
        }
        public Task OnActionExecutedAsync(HttpActionExecutedContext actionExecutedContext, CancellationToken cancellationToken)
        {
            return Task.CompletedTask;
        }

        public Task OnActionExecutingAsync(HttpActionContext actionContext, CancellationToken cancellationToken)
        {
            return Task.CompletedTask;
        }
    }
}
