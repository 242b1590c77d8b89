/*
 * Answers a NotImplementedException with an empty 501 response and logs the exception as an error.
 * The logger's context is the controller's type. Any other exception passes through unchanged.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http.Filters;
using Serilog;

namespace WelroMex.WebAPI.Filters.Exception
{
    public class NotImplementedExceptionFilterAttribute : ExceptionFilterAttribute
    {
        public override Task OnExceptionAsync(HttpActionExecutedContext actionExecutedContext, CancellationToken cancellationToken)
        {
            if (!(actionExecutedContext.Exception is NotImplementedException))
            {
                return Task.CompletedTask;
            }

            actionExecutedContext.Response = new HttpResponseMessage(HttpStatusCode.NotImplemented);

            // Using the controller's runtime type as the logging context shows which controller
            // raised the exception.
            Log.ForContext(actionExecutedContext.ActionContext.ControllerContext.Controller.GetType())
                .Error(actionExecutedContext.Exception, "Controller not implemented, or some feature has not been completed");

            return Task.CompletedTask;
        }
    }
}
