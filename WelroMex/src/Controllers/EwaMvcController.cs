using System;
using System.Security.Claims;
using System.Web.Mvc;
using Serilog;

namespace WelroMex.Controllers
{
    /// <summary>
    ///     Common EWA controller to support provide common logging and error handling 
    ///     panic button functionality and exception reporting.
    /// </summary>
    public class EwaMvcController : Controller
    {
        /// <summary>
        /// Shared with derived controllers, and used by OnException to record the error.
        /// </summary>
        protected ILogger logger;

        /// <inheritdoc />
        /// <param name="logger">Logs an error when the action result throws an exception</param>
        protected EwaMvcController(ILogger logger)
        {
            this.logger = logger;
        }

        /// <summary>
        ///     Shows the default error page
        /// </summary>
        /// <returns>The <see cref="ActionResult"/> to show an error page</returns>
        protected ActionResult ErrorPage()
        {
            // Renders the Error view with no model.
            return View("Error");
        }

        /// <summary>
        ///     Shows an error page with debug information for the provided exception
        /// </summary>
        /// <param name="e">The exception provide debug information for</param>
        /// <returns>The <see cref="ActionResult"/> to show an error page</returns>
        protected ActionResult ErrorPage(Exception e)
        {
            // The model carries the exception message and stack trace to the view.
            return View("Error", new ErrorPageModel(e));
        }

        /// <summary>
        ///     Shows an error page with the provided text details
        /// </summary>
        /// <param name="title">The title</param>
        /// <param name="message">The message</param>
        /// <returns></returns>
        protected ActionResult ErrorPage(string title, string message)
        {
            return View("Error", new ErrorPageModel
            {
                Title = title,
                Message = message
            });
        }

        /// <summary>
        /// Null when the current user isn't a ClaimsPrincipal.
        /// </summary>
        protected ClaimsPrincipal ClaimsUser => User as ClaimsPrincipal;

        /// <summary>
        ///     Override <see cref="Controller.OnException(ExceptionContext)"/>
        /// </summary>
        /// <param name="filterContext"></param>
        protected override void OnException(ExceptionContext filterContext)
        {
            // To keep the correct logging indentation
            logger.Debug("Unhandled error occured. Logging exception");

            var error = filterContext.Exception;
            logger.Error(error, "Unhandled error occured. Showing default error page to user");
            // With custom errors on, users get the plain page; otherwise the page shows the
            // exception message and stack trace.
            filterContext.Result = filterContext.HttpContext.IsCustomErrorEnabled
                ? ErrorPage()
                : ErrorPage(error);
            // Marks the exception handled so MVC renders the Result above instead of passing the
            // exception on.
            filterContext.ExceptionHandled = true;
        }
    }
}
