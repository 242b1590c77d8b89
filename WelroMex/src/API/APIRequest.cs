using System.Net;
using System.Net.Http;
using System.Web.Http;
using PriraTor.WebApps.Common;
using MediatR;

namespace WelroMex.API
{
    /// <summary>
    /// Requests answered with a reference type that has a public parameterless constructor.
    /// </summary>
    public class ApiRequest<T> : IRequest<T> where T : class, new() { }
    
    /// <summary>
    /// Additional layer of indirection required given the nature of the individual *Api.cs classes that accept 
    /// metadata action result as a parameter, while the below IRequestHandler interface requires the root method to contain the IRequest
    /// itself as a parameter only. This layer of indirection simply invokes the Handle method given
    /// the ApiRequest is available itself within closure.
    /// </summary>
    public abstract class ApiRequestHandler<TRequest, TResponse> : IRequestHandler<TRequest, TResponse> where TRequest: ApiRequest<TResponse>
                                                                   where TResponse : class, new()
    {
        public abstract System.Threading.Tasks.Task<TResponse> Handle(TRequest request, System.Threading.CancellationToken cancellationToken);

        /// <summary>
        /// Throws rather than returns, so callers leave the handler at this point with a 403
        /// response and a fixed reason phrase.
        /// </summary>
        protected internal void Forbidden()
        {
            throw new HttpResponseException(new HttpResponseMessage(HttpStatusCode.Forbidden) { ReasonPhrase = "Access to resource forbidden" });
        }
    }
}
