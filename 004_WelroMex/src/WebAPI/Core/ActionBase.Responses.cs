using System.Net;
using System.Net.Http;

namespace WelroMex.WebAPI.Core
{
    public partial class ActionBase
    {
        /// <summary>
        /// A response to the request with the payload in the format the request negotiates; no
        /// body when there is no payload.
        /// </summary>
        protected HttpResponseMessage CreateResponse(HttpStatusCode code, object payload)
        {
            return payload == null
                ? Request.CreateResponse(code)
                : Request.CreateResponse(code, payload);
        }
    }
}
