/*
 * Looks up an image field's stored details by the request id and returns its MIME type with a
 * stream opened on the stored content.
 */
using System.Threading;
using System.Threading.Tasks;
using PriraTor.WebApps.Administration.Fields;
using MediatR;

namespace WelroMex.MVC.Partial.Requests
{
    public class GetImageFieldDataRequestHandler : IRequestHandler<GetImageFieldDataRequest, GetImageFieldDataResponse>
    {
        private readonly IImageFieldRepository _imageFieldRepository;

        public GetImageFieldDataRequestHandler(IImageFieldRepository imageFieldRepository)
        {
            _imageFieldRepository = imageFieldRepository;
        }

        #region IRequestHandler<GetImageFieldDataRequest,GetImageFieldDataResponse>

        public Task<GetImageFieldDataResponse> Handle(GetImageFieldDataRequest request,
            CancellationToken cancellationToken)
        {
            var details = _imageFieldRepository.GetDetails(request.Id);

            // An unknown id surfaces as an HTTP 404 rather than a null response, so callers never
            // receive a response without data.
            if (details is null)
            {
                throw new System.Web.HttpException(404, "Image not found");
            }

            var response = new GetImageFieldDataResponse
            {
                ContentType = details.Mime,
                Data = _imageFieldRepository.Open(details.Id, false)
            };

            // The work is synchronous, so the result is wrapped in an already completed task.
            return Task.FromResult(response);
        }

        #endregion
    }
}
