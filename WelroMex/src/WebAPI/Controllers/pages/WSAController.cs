/*
 * Routes authenticated POST requests for WSA pages under api/pages/wsa to the submit or cancel
 * action. The controller holds two factory delegates from the container. Each request builds a new
 * action from the page id and the body, and RespondingTo(ActionContext) runs that action to
 * produce the HTTP result.
 */
using System.Net;
using System.Web.Http;

using WelroMex.WebAPI.Actions.Page;
using Swashbuckle.Swagger.Annotations;

namespace WelroMex.WebAPI.Controllers.pages
{
    [RoutePrefix("api/pages/wsa")]
    [Authorize]
    public class WSAController : ApiController
    {
        private readonly PostCancelPageAction.Factory _postCancelPageActionFactory;
        private readonly PostSubmitPageAction.Factory _postSubmitPageActionFactory;

        public WSAController(PostSubmitPageAction.Factory postSubmitPageActionFactory,
            PostCancelPageAction.Factory postCancelPageActionFactory)
        {
            _postSubmitPageActionFactory = postSubmitPageActionFactory;
            _postCancelPageActionFactory = postCancelPageActionFactory;
        }

        [Route("{pageId}/submit")]
        [HttpPost]
        [SwaggerResponse(HttpStatusCode.OK, "Created scanned document", null)]
        public IHttpActionResult PostSubmitPage(string pageId, PostSubmitWSAPageRequestModel model)
        {
            // A fresh action is built for each request, because actions keep per-request state
            // such as the session and output name.
            return _postSubmitPageActionFactory.Invoke(pageId, model).RespondingTo(ActionContext);
        }

        [Route("{pageId}/cancel")]
        [HttpPost]
        public IHttpActionResult PostCancelPage(string pageId, PostCancelWSAPageRequestModel model)
        {
            // Cancel uses the same pattern as submit but with its own factory, and no Swagger
            // response is declared.
            return _postCancelPageActionFactory.Invoke(pageId, model).RespondingTo(ActionContext);
        }
    }
}
