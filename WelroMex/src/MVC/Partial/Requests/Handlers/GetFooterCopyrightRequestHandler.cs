using System.Threading;
using System.Threading.Tasks;
using PriraTor.WebApps.Licensing;
using MediatR;

namespace WelroMex.MVC.Partial.Requests.Handlers
{
    public class GetFooterCopyrightRequestHandler : IRequestHandler<GetFooterCopyrightRequest, string>
    {
        private readonly ILicenseManager _licenseManager;

        public GetFooterCopyrightRequestHandler(ILicenseManager licenseManager)
        {
            _licenseManager = licenseManager;
        }
        
        public Task<string> Handle(GetFooterCopyrightRequest request, CancellationToken cancellationToken)
        {
            // When no license is found the result is null, not an empty string.
            return Task.FromResult(_licenseManager.Status.Found ? $"Licensed to {_licenseManager.License.Company}" : null);
        }
    }
}
