/*
 * Base class for request actions that are their own IHttpActionResult. A subclass registers
 * ordered steps with AddAction, RespondingTo captures the request, principal and HttpContext, and
 * ExecuteAsync runs the steps until one yields a response. A step returns null, or a task with a
 * null result (see Continue), to pass control on, or uses a response helper to stop. Any
 * exception, including running out of steps, becomes a 500 reply.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Net;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Net.Http.Headers;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;
using System.Web.Http.Controllers;
using WelroMex.Session;
using WelroMex.WebAPI.Models;
using Serilog;

namespace WelroMex.WebAPI.Core
{
    public partial class ActionBase : IHttpActionResult
    {
        private readonly ISessionService _sessionService;
        private HttpContext _httpContext;
        protected IPrincipal User { get; private set; }

        /// <summary>
        /// Steps run in the order they were added; the first one that completes with a non-null
        /// response ends the pipeline, and later steps never run.
        /// </summary>
        private readonly IList<Func<CancellationToken, Task<HttpResponseMessage>>> _actions
            = new List<Func<CancellationToken, Task<HttpResponseMessage>>>();

        protected ActionBase(ISessionService sessionService)
        {
            _sessionService = sessionService;
        }

        protected void AddAction(Func<CancellationToken, Task<HttpResponseMessage>> action)
        {
            _actions.Add(action);
        }

        /// <summary>
        /// Must run before ExecuteAsync: the response helpers and the error path both use Request,
        /// and the HttpContext captured here is restored before each step.
        /// </summary>
        internal IHttpActionResult RespondingTo(HttpActionContext actionContext)
        {
            Request = actionContext.Request;
            User = actionContext.RequestContext.Principal;
            _httpContext = HttpContext.Current;
            return this;
        }

        public HttpRequestMessage Request { get; set; }

        public async Task<HttpResponseMessage> ExecuteAsync(CancellationToken ct)
        {
            try
            {
                return await RunActionsAndSave(ct);
            }
            catch (Exception exception)
            {
                // Covers both a failing step and the case where no step returned a response, so
                // the caller gets a 500 reply instead of the exception.
                return Request.CreateErrorResponse(HttpStatusCode.InternalServerError, "Internal error", exception);
            }
        }

        private async Task<HttpResponseMessage> RunActionsAndSave(CancellationToken ct)
        {
            foreach (var action in _actions)
            {
                // Each step starts in the request's context (session, path mapping), which the
                // host need not carry across the awaits of the steps before it.
                HttpContext.Current = _httpContext;
                var task = action(ct);
                // A null task and a task whose result is null both count as not handled, so the
                // loop moves on to the next step.
                if (task != null)
                {
                    var result = await task;
                    if (result != null)
                    {
                        return result;
                    }
                }
            }

            // Reached when the list is empty or every step passed; ExecuteAsync turns this into a
            // 500.
            throw new ApplicationException("Actions did not complete with a valid result");
        }

        protected HttpResponseMessage NotFound(object payload = null)
        {
            return CreateResponse(HttpStatusCode.NotFound, payload);
        }

        protected HttpResponseMessage Ok(object model = null)
        {
            return CreateResponse(HttpStatusCode.OK, model);
        }

        protected Task<HttpResponseMessage> Continue()
        {
            return Task.FromResult<HttpResponseMessage>(null);
        }

        protected Task<HttpResponseMessage> Forbidden(string message)
        {
            return Task.FromResult(Request.CreateResponse(HttpStatusCode.Forbidden, message));
        }

        protected Task<HttpResponseMessage> BadRequest(string message)
        {
            return Task.FromResult(Request.CreateResponse(HttpStatusCode.BadRequest, message));
        }

        protected ISession GetSession()
        {
            // Returns null when no session id is found or the service lookup fails, so callers
            // must check for null.
            var sessionId = Session.Session.Get();
            if (sessionId != null && _sessionService.TryGet(sessionId, out var session, true))
            {
                return session;
            }

            return null;
        }

        protected Task<HttpResponseMessage> Unauthorised(string message)
        {
            return Task.FromResult(Request.CreateResponse(HttpStatusCode.Unauthorized, message));
        }

        /// <summary>
        /// Serializes as ErrorModel with a fixed JSON formatter, so content negotiation is
        /// bypassed. A null model becomes ErrorNotProvidedModel, and a missing Timestamp is set to
        /// the current UTC time.
        /// </summary>
        protected HttpResponseMessage ErrorResponse(HttpStatusCode code, ErrorModel model)
        {
            var response = new HttpResponseMessage {StatusCode = code};
            if (model == null)
            {
                model = new ErrorNotProvidedModel();
            }

            if (!model.Timestamp.HasValue)
            {
                model.Timestamp = DateTime.UtcNow;
            }

            response.Content = new ObjectContent(typeof (ErrorModel), model, new JsonMediaTypeFormatter());
            return response;
        }

        /// <summary>
        /// The default hook returns null; a subclass can override it to map an exception to a
        /// response.
        /// </summary>
        protected virtual HttpResponseMessage HandleCommon(Exception e)
        {
            return null;
        }
    }

    public class ErrorNotProvidedModel : ErrorModel
    {
        public override string Type => "ErrorNotProvided";
    }

    class EWAHeaders
    {
        public const string Session = "x-ewa-session";
    }
}
