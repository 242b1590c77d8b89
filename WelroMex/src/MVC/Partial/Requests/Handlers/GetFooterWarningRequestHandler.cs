/*
 * Picks at most one footer warning from the license manager's status by checking in a fixed order:
 * not found, expired, not valid, expiring within 30 days, then demonstration. The first check that
 * matches supplies the text, and a null result means there is no warning.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using PriraTor.WebApps.Licensing;
using MediatR;

namespace WelroMex.MVC.Partial.Requests.Handlers
{
    public class GetFooterWarningRequestHandler : IRequestHandler<GetFooterWarningRequest, string>
    {
        private readonly ILicenseManager _licenseManager;

        public GetFooterWarningRequestHandler(ILicenseManager licenseManager)
        {
            _licenseManager = licenseManager;
        }
        
        public Task<string> Handle(GetFooterWarningRequest request, CancellationToken cancellationToken)
        {
            return Task.FromResult(getWarning());
        }

        private string getWarning()
        {
            // Order matters: an expired license shows the expiry text rather than the invalid one,
            // and a demonstration license close to expiry shows the expiry message.
            if (!_licenseManager.Status.Found)
            {
                return "This instance of PriraTor WebApps is not licensed";
            }

            if (_licenseManager.Status.Expired)
            {
                return "This instance of PriraTor WebApps has expired";
            }

            if (!_licenseManager.Status.Valid)
            {
                return "This instance of PriraTor WebApps does not have a valid license";
            }

            if (willExpireSoon())
            {
                return expiryMessage();
            }

            if (_licenseManager.Status.Demonstration)
            {
                return "This is a Demonstration instance of PriraTor WebApps";
            }

            return null;
        }

        private bool willExpireSoon()
        {
            // Thirty days left or fewer counts as soon. A null license gives -1, so it also
            // counts.
            return daysLeft(_licenseManager.License) <= 30;
        }

        private int daysLeft(License license)
        {
            if (license == null)
            {
                return -1;
            }

            // Floor rounds partial days down: an expiry 10.5 days after today's midnight gives 10.
            return (int)(Math.Floor((license.Expiry - DateTime.Today).TotalDays));
        }

        private string expiryMessage()
        {
            var expiry = _licenseManager.License?.Expiry;
            // Without a license the span is zero, which gives the wording "today". Otherwise the
            // unfloored TotalDays value and the long date form of the expiry are used.
            var daysLeft = ((expiry ?? DateTime.Today) - DateTime.Today).TotalDays;
            var dateMessage = daysLeft > 0 ? $"in {daysLeft} days on {expiry:D}" : "today";
            return $"This instance of PriraTor WebApps is set to expire {dateMessage}";
        }
    }
}
