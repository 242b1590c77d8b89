/*
 * Tests LicenseModel and EncryptionCipher in a fresh temporary folder that the constructor creates
 * and Dispose deletes. SavedAndLoaded builds a ninety-day production licence for the current host,
 * lets a test alter it, saves it as license.xml and loads it back, so each check runs on a loaded
 * licence. The cases are a valid licence, a field changed after loading, another host, expiry and
 * near expiry, a file that is not a licence, and a cipher round trip.
 */
using System;
using System.Collections.Generic;
using System.IO;
using LicenseLibrary;
using LicenseLibrary.Models;
using Xunit;

namespace WelroMex.Tests.Libraries
{
    /// <summary>
    /// The licence model on its own, in a temporary folder; no licence is handed to the site.
    /// </summary>
    public class LicenseLibraryTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "license-tests-" + Guid.NewGuid().ToString("N"));

        public LicenseLibraryTests() => Directory.CreateDirectory(_folder);

        public void Dispose() => Directory.Delete(_folder, true);

        /// <summary>
        /// The optional change runs before SaveLicense, so the saved file carries it; changes made
        /// after loading are not part of what was saved.
        /// </summary>
        private LicenseModel SavedAndLoaded(Action<LicenseModel> change = null)
        {
            var license = new LicenseModel
            {
                Company = "Test Company",
                HostName = LicenseModel.GetHostname(),
                ExpiryDate = DateTime.Today.AddDays(90),
                LicenseID = "T-1",
                LicenseType = LicenseLibrary.Models.Type.Production,
                LicensedModules = new List<Module> { new Module { Name = "RIA", Enabled = true, Instances = 2 } }
            };
            change?.Invoke(license);
            var path = Path.Combine(_folder, "license.xml");
            license.SaveLicense(path);
            return LicenseModel.LoadLicense(path);
        }

        [Fact]
        public void SavedLicenseLoadsBackValidOnThisHost()
        {
            var loaded = SavedAndLoaded();

            var result = loaded.IsLicenseValid();

            Assert.True(result.IsValid, result.ErrorMessage);
            Assert.Equal("license.xml", loaded.FileName);
            Assert.Equal("RIA", Assert.Single(loaded.LicensedModules).Name);
            Assert.Null(result.WarningMessage);
        }

        [Fact]
        public void ChangedFieldFailsTheSignatureCheck()
        {
            var loaded = SavedAndLoaded();
            // Raising the instance count after loading leaves the stored signature unchanged, and
            // the validity check reports the mismatch.
            loaded.LicensedModules[0].Instances = 50;

            var result = loaded.IsLicenseValid();

            Assert.False(result.IsValid);
            Assert.Contains("signature", result.ErrorMessage);
        }

        [Fact]
        public void OtherHostNameFails()
        {
            var result = SavedAndLoaded(l => l.HostName = "another-host.example").IsLicenseValid();

            Assert.False(result.IsValid);
            Assert.Contains("hostname", result.ErrorMessage);
        }

        [Fact]
        public void ExpiredDateFailsAndNearExpiryWarns()
        {
            var expired = SavedAndLoaded(l => l.ExpiryDate = DateTime.Today.AddDays(-1)).IsLicenseValid();
            // One day past gives an error; ten days ahead is still valid but brings a warning
            // naming the days left.
            var nearExpiry = SavedAndLoaded(l => l.ExpiryDate = DateTime.Today.AddDays(10)).IsLicenseValid();

            Assert.False(expired.IsValid);
            Assert.Contains("expired", expired.ErrorMessage);
            Assert.True(nearExpiry.IsValid);
            Assert.Contains("will expire in 10 days", nearExpiry.WarningMessage);
        }

        [Fact]
        public void FileThatIsNoLicenseIsRefused()
        {
            var path = Path.Combine(_folder, "license.xml");
            File.WriteAllText(path, "<settings>not a licence</settings>");

            // Assert.Throws matches the exact type, so LoadLicense must throw a plain Exception
            // here, not a subtype.
            var error = Assert.Throws<Exception>(() => LicenseModel.LoadLicense(path));

            Assert.Contains("not a valid license file", error.Message);
        }

        [Fact]
        public void EncryptionCipherRoundTrips()
        {
            var cipher = EncryptionCipher.Encrypt("Some text – with ünïcode", "pass phrase");

            // The cipher text differs from the input, and decrypting with the same pass phrase
            // restores the non-ASCII characters unchanged.
            Assert.NotEqual("Some text – with ünïcode", cipher);
            Assert.Equal("Some text – with ünïcode", EncryptionCipher.Decrypt(cipher, "pass phrase"));
        }
    }
}
