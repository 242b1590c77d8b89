/*
 * Builds the license view for the administration page from the license manager: the license
 * itself, its status, an error line and a status line. getError picks the first matching problem
 * in a fixed order. It and getStatus share the 30-day expiry test and the expiry message, and both
 * of those compare License.Expiry with today's date.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using WelroMex.API.Administration.License.Models;
using PriraTor.WebApps.Licensing;
using PriraTor.WebApps.Licensing.Contracts;
using MediatR;

namespace WelroMex.API.Administration.License.Requests.Handler
{
    public static class GetLicenseHandler
    {
        public class Handler : IRequestHandler<GetLicenseRequest, LicenseModel>
        {
            private readonly ILicenseManager _licenseManager;

            public Handler(ILicenseManager licenseManager)
            {
                _licenseManager = licenseManager;
            }

            public async Task<LicenseModel> Handle(GetLicenseRequest request,
                CancellationToken cancellationToken)
            {
                return new LicenseModel
                {
                    License = _licenseManager.License,
                    Error = getError(),
                    StatusMessage = getStatus(),
                    Status = _licenseManager.Status
                };
            }

            /// <summary>
            /// Returns null for an invalid license. For a valid one it returns the expiry message
            /// only when more than 30 days remain, and null inside the 30-day window.
            /// </summary>
            private string getStatus()
            {
                if (!_licenseManager.Status.Valid) return null;
                if (!willExpireSoon()) return expiryMessage();
                return null;
            }

            private string expiryMessage()
            {
                var expiryDate = _licenseManager.License?.Expiry;
                // With no license the expiry falls back to today, giving 0 days and the "today"
                // wording. Example: an expiry 12 days ahead gives 12, so the text reads "in 12
                // days on" followed by the long date.
                var demoDays = ((expiryDate ?? DateTime.Today) - DateTime.Today).TotalDays;
                var later = demoDays > 0
                    ? $"in {demoDays} days on {expiryDate:D}"
                    : "today";
                return $"This instance of PriraTor WebApps is set to expire " +
                       $"{later}";
            }

            private string getError()
            {
                // Checks run in this order and the first hit wins. An expired license reports
                // expiry even if it is also a demonstration, and the 30-day warning outranks the
                // demonstration notice.
                if (!_licenseManager.Status.Found) return "This instance of PriraTor WebApps is not licensed";
                if (_licenseManager.Status.Expired) return "This instance of PriraTor WebApps has expired";
                if (!_licenseManager.Status.Valid) return "This instance of PriraTor WebApps does not have a valid license";
                if (willExpireSoon()) return expiryMessage();
                if (_licenseManager.Status.Demonstration) return "This is a Demonstration instance of PriraTor WebApps";
                return null;
            }


            private bool willExpireSoon()
            {
                return daysLeft() <= 30;
            }

            /// <summary>
            /// Counts whole days from today to expiry, rounded down. A missing license counts as
            /// -1, so willExpireSoon treats it as inside the window. Example: an expiry 30 days
            /// ahead gives 30, which still counts as soon.
            /// </summary>
            private int daysLeft()
            {
                if (_licenseManager.License == null) return -1;
                return (int) Math.Floor((_licenseManager.License.Expiry - DateTime.Today).TotalDays);
            }
        }
    }
}
