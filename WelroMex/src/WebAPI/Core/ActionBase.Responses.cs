using System.Net;
using System.Net.Http;

namespace WelroMex.WebAPI.Core
{
    public partial class ActionBase
    {
        /// <summary>
        /// A response of the request with this status, the payload (if any) as its body in the
        /// format the request negotiates.
        /// </summary>
        protected HttpResponseMessage CreateResponse(HttpStatusCode code, object payload)
        {
            return payload == null ? Request.CreateResponse(code) : Request.CreateResponse(code, payload);
        }
    }
}
