/*
 * Adds an X-API-Version header to each response after the action runs. The value is the file
 * version of the assembly that holds WebAPIConfig. When the action produced no response, the
 * header is skipped.
 */
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http.Filters;

namespace WelroMex.WebAPI.Filters
{
    public class ApiVersionFilter : ActionFilterAttribute
    {
        public override Task OnActionExecutedAsync(HttpActionExecutedContext actionExecutedContext, CancellationToken cancellationToken)
        {
            if (actionExecutedContext.Response == null)
            {
                return Task.CompletedTask;
            }

            // The version is read from the assembly file on each response; it is not cached.
            string version = FileVersionInfo.GetVersionInfo(typeof(WebAPIConfig).Assembly.Location).FileVersion;
            
            actionExecutedContext.Response.Headers.Add("X-API-Version", version);
            
            return Task.CompletedTask;
        }
    }
}
