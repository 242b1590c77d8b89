/*
 * Checks the error and status text the licence handler gives for each combination of the found,
 * valid, expired and demonstration flags and the days left before expiry. A small manager supplies
 * only License and Status to the handler, and both texts are compared by prefix because the status
 * ends in a date.
 */
using System;
using System.IO;
using System.Threading;
using LicenseLibrary.Models;
using PriraTor.WebApps.Licensing;
using PriraTor.WebApps.Licensing.Contracts;
using WelroMex.API.Administration.License.Requests;
using WelroMex.API.Administration.License.Requests.Handler;
using Xunit;

namespace WelroMex.Tests.Administration
{
    /// <summary>
    /// What the licence screen says for each state of the loaded licence.
    /// </summary>
    public class LicenseStatusTests
    {
        /// <summary>
        /// Load and TryGetModule throw, so the test fails if the handler ever calls them.
        /// </summary>
        private class Manager : ILicenseManager
        {
            public PriraTor.WebApps.Licensing.License License { get; set; }
            public ILicenseStatus Status { get; set; }
            public void Load(Stream licenseFile) => throw new NotSupportedException();
            public bool TryGetModule(string name, out Module module) => throw new NotSupportedException();
        }

        /// <summary>
        /// Each row holds the four status flags, the days from today to expiry (null means no
        /// licence object at all), and the expected error and status prefixes, where null means the
        /// message itself must be null.
        /// </summary>
        [Theory]
        [InlineData(false, false, false, false, null, "This instance of PriraTor WebApps is not licensed", null)]
        [InlineData(true, true, true, false, -3, "This instance of PriraTor WebApps has expired", null)]
        [InlineData(true, false, false, false, 200, "This instance of PriraTor WebApps does not have a valid license", null)]
        [InlineData(true, true, false, false, 10, "This instance of PriraTor WebApps is set to expire in 10 days on", null)]
        [InlineData(true, true, false, true, 200, "This is a Demonstration instance of PriraTor WebApps", "This instance of PriraTor WebApps is set to expire in 200 days on")]
        [InlineData(true, true, false, false, 200, null, "This instance of PriraTor WebApps is set to expire in 200 days on")]
        public void ErrorAndStatusFollowTheLicence(bool found, bool valid, bool expired, bool demonstration, int? days, string error, string status)
        {
            // The expiry is today plus the given days, so 10 gives a status that begins "set to
            // expire in 10 days on" followed by the date.
            var manager = new Manager
            {
                Status = new LicenseStatus(found, valid, expired, demonstration),
                License = days == null ? null : new PriraTor.WebApps.Licensing.License(new LicenseModel { LicenseID = "l", ExpiryDate = DateTime.Today.AddDays(days.Value) })
            };

            // The handler's task is awaited synchronously because the test method is not async.
            var model = new GetLicenseHandler.Handler(manager).Handle(new GetLicenseRequest(), CancellationToken.None).GetAwaiter().GetResult();

            // Cutting the message to the expected text's length compares only the prefix, so the
            // date after "on" may be anything; when the expected text is null the whole message
            // must be null.
            Assert.Equal(error, error == null ? model.Error : model.Error?.Substring(0, Math.Min(model.Error.Length, error.Length)));
            Assert.Equal(status, status == null ? model.StatusMessage : model.StatusMessage?.Substring(0, Math.Min(model.StatusMessage.Length, status.Length)));
        }
    }
}
