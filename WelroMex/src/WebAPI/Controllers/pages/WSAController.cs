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
        private readonly PostCancelPageAction.Factory _postCancelPageAction;
        private readonly PostSubmitPageAction.Factory _postSubmitPageActionFactory;

        public WSAController(PostSubmitPageAction.Factory postSubmitPageActionFactory,
            PostCancelPageAction.Factory postCancelPageAction)
        {
            _postSubmitPageActionFactory = postSubmitPageActionFactory;
            _postCancelPageAction = postCancelPageAction;
        }

        [Route("{pageId}/submit")]
        [HttpPost]
        [SwaggerResponse(HttpStatusCode.OK, "Created scanned document", null)]
        public IHttpActionResult PostSubmitPage(string pageId, PostSubmitWSAPageRequestModel model)
        {
            return _postSubmitPageActionFactory.Invoke(pageId, model).RespondingTo(ActionContext);
        }

        [Route("{pageId}/cancel")]
        [HttpPost]
        public IHttpActionResult PostCancelPage(string pageId, PostCancelWSAPageRequestModel model)
        {
            return _postCancelPageAction.Invoke(pageId, model).RespondingTo(ActionContext);
        }
    }
}
