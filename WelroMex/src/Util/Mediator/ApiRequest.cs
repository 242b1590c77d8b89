using MediatR;

namespace WelroMex.Util.Mediator
{
    /// <summary>
    /// A request whose handler answers with an <see cref="ApiResult{T}"/>.
    /// </summary>
    public interface IApiRequest<T> : IRequest<ApiResult<T>>
    {
    }

    /// <summary>
    /// The payload of a successful API request.
    /// </summary>
    public class ApiResult<T>
    {
        public T Payload { get; private set; }

        public static ApiResult<T> Success(T payload) => new ApiResult<T> { Payload = payload };
    }
}
