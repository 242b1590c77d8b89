/*
 * Sets a private, must-revalidate Cache-Control header on each response after the action runs. Its
 * max-age is Duration minutes. This replaces any Cache-Control header the action set, and when
 * there is no response, nothing is done.
 */
using System;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http.Filters;

namespace WelroMex.WebAPI.Filters
{
    public class CacheAttribute : ActionFilterAttribute
    {
        /// <summary>
        /// Duration is in minutes; the default of 15 gives max-age=900 seconds.
        /// </summary>
        public int Duration { get; set; } = 15;

        public override Task OnActionExecutedAsync(HttpActionExecutedContext actionExecutedContext, CancellationToken cancellationToken)
        {
            if (actionExecutedContext.Response != null)
            {
                actionExecutedContext.Response.Headers.CacheControl = new CacheControlHeaderValue
                {
                    MaxAge = TimeSpan.FromMinutes(Duration), 
                    MustRevalidate = true,
                    Private = true
                };
            }

            return Task.CompletedTask;
        }
    }
}
