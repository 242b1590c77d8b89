/*
 * Turns integration exceptions into HTTP responses. A service-error exception becomes a 500 with a
 * camel-cased JSON body built from IntegrationServiceErrorModel, and an unauthorised-integration
 * exception becomes an empty 401. Any other exception leaves the response untouched for other
 * filters. ExceptionFilter skips any context whose Response is already set, so it does not replace
 * a response set here.
 */
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http.Filters;
using WelroMex.API.Integrations.Models;
using WelroMex.Integrations.Exceptions;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace WelroMex.WebAPI.Filters.Exception
{
    public class IntegrationExceptionFilterAttribute : ExceptionFilterAttribute
    {
        public override async Task OnExceptionAsync(HttpActionExecutedContext actionExecutedContext, CancellationToken cancellationToken)
        {
                        
            switch (actionExecutedContext.Exception)
            {
                case IntergationsServiceErrorException error:

                    actionExecutedContext.Response = new HttpResponseMessage()
                    {
                        StatusCode = HttpStatusCode.InternalServerError,
                        Content = getError(error)
                    };
                    break;
                    
                case UnauthorisedIntegrationException unauthorisedException:
                    
                    actionExecutedContext.Response = new HttpResponseMessage()
                    {
                        StatusCode = HttpStatusCode.Unauthorized
                    };
                    break;
            }
        }

        private HttpContent getError(IntergationsServiceErrorException error)
        {
            // The camel-case resolver lowers the first letter of each property name, so a property
            // such as Message is written as "message". StringContent sends the body with its
            // default text/plain content type.
            return new StringContent(JsonConvert.SerializeObject(new IntegrationServiceErrorModel(error), Formatting.None, new JsonSerializerSettings()
            {
                ContractResolver = new CamelCasePropertyNamesContractResolver()
            }));
        }
    }
}
