/*
 * Returns the connection-setting template for one provider. A null result from the provider
 * service becomes a 404. Otherwise the settings pass through SettingTemplateMapper.
 */
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using PriraTor.WebApps.Payments;
using WelroMex.API.Administration.Payments.Models;
using MediatR;

namespace WelroMex.API.Administration.Payments.Requests.Handlers
{
    public class GetProviderTempalteRequestHandler : IRequestHandler<GetProviderTemplateRequest,
        ProviderTemplateModel>
    {
        private readonly IPaymentProviderService _service;

        public GetProviderTempalteRequestHandler(IPaymentProviderService service)
        {
            _service = service;
        }

        public async Task<ProviderTemplateModel> Handle(GetProviderTemplateRequest request,
            CancellationToken cancellationToken)
        {
            var settings = await _service.GetConnectionSettings(request.ProviderId);
            if (settings == null) throw new HttpResponseException(HttpStatusCode.NotFound);
            return new ProviderTemplateModel
            {
                Settings = SettingTemplateMapper.Map(settings)
            };
        }
    }
}
