/*
 * Translates exceptions into HTTP responses. ExceptionFilter acts only when no earlier filter has
 * set a response: access-denied exceptions give 403, HttpException gives its own code and message,
 * and anything else is logged and answered with 500. ValidationFilter overrides that method
 * without calling base, so it handles only FluentValidation failures: it answers 400 with a JSON
 * list of the failures and clears the exception.
 */
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http.Filters;
using FluentValidation;
using Serilog;

namespace WelroMex.WebAPI.Filters
{
    public class ExceptionFilter : ExceptionFilterAttribute
    {
        public override Task OnExceptionAsync(HttpActionExecutedContext actionExecutedContext, CancellationToken cancellationToken)
        {
            // Both conditions are needed, so a response set earlier, for example by
            // IntegrationExceptionFilterAttribute, is never overwritten.
            if (actionExecutedContext.Exception != null && actionExecutedContext.Response == null)
            {
                switch (actionExecutedContext.Exception)
                {
                    // The command handlers throw this for unauthenticated callers, so those
                    // callers get 403 here, not 401.
                    case System.UnauthorizedAccessException _:
                        actionExecutedContext.Response = new HttpResponseMessage(HttpStatusCode.Forbidden);
                        break;
                    case HttpException httpException:
                        // The code and the message pass straight through; for example,
                        // HttpException(404, "Missing") becomes a 404 whose reason phrase is
                        // "Missing".
                        actionExecutedContext.Response = new HttpResponseMessage((HttpStatusCode)httpException.GetHttpCode())
                        {
                            ReasonPhrase = httpException.Message
                        };
                        break;
                    default:
                        // Only this fallback branch logs, and the client sees a generic reason
                        // phrase instead of the exception details.
                        Log.Error(actionExecutedContext.Exception, "Request has failed. Issuing response code 500");
                        actionExecutedContext.Response = new HttpResponseMessage(HttpStatusCode.InternalServerError)
                        {
                            ReasonPhrase = "Request failed due to service error. Details have been logged"
                        };
                        break;
                }
            }

            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// Since base is never called, any exception other than a ValidationException is left entirely
    /// alone by this filter.
    /// </summary>
    public class ValidationFilter : ExceptionFilter
    {
        public override Task OnExceptionAsync(HttpActionExecutedContext actionExecutedContext, CancellationToken cancellationToken)
        {
            if (actionExecutedContext.Exception is ValidationException vEx)
            {
                // The JSON formatter is fixed, whatever the Accept header says. For example, an
                // empty key name gives Errors: [{Name: "Name", Message: "Application key name
                // cannot be empty"}].
                actionExecutedContext.Response = new HttpResponseMessage(HttpStatusCode.BadRequest)
                {
                    Content = new ObjectContent(typeof(ValidationResponse),
                        new ValidationResponse
                        {
                            Message = vEx.Message,
                            Errors = vEx.Errors.Select(failure => new ValidationError{Name = failure.PropertyName, Message = failure.ErrorMessage}).ToArray()
                        },
                         new JsonMediaTypeFormatter())
                };

                // Clearing the exception means ExceptionFilter's check, which needs a non-null
                // Exception, leaves this 400 response in place.
                actionExecutedContext.Exception = null;
            }

            return Task.CompletedTask;
        }
    }
    
    /// <summary>
    /// The body of a 400 response: the exception message, plus one entry for each failed rule.
    /// </summary>
    public class ValidationResponse
    {
        public string Message { get; set; }
        public ValidationError[] Errors { get; set; }
    }

    /// <summary>
    /// Name holds the property name of the failing member, and Message holds that rule's error
    /// message.
    /// </summary>
    public class ValidationError
    {
        public string Name { get; set; }
        
        public string Message { get; set; }
    }
}
