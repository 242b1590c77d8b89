/*
 * Drives the capture administration through the running site shared by the "site" collection. It
 * signs in as the administrator or as the user alice for each check. The first test saves scan
 * profiles through the administrator's PUT and reads them back through the user API. The second
 * writes two quota pools straight into the site's capture SQLite database, then reads them through
 * the administrator's pool and device endpoints.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Data.Sqlite;
using Newtonsoft.Json.Linq;
using PriraTor.Libraries.Testing.Shared;
using WelroMex.Tests.Harness;
using Xunit;

namespace WelroMex.Tests.Capture
{
    /// <summary>
    /// Scan profiles (administration/capture/scanProfiles and api/scanprofiles) and the capture administration's
    /// pools and devices. No licence is made, so no device can register and every pool counts as expired.
    /// </summary>
    [Collection("site")]
    public class CaptureAdministrationTests
    {
        private readonly SiteFixture _site;

        /// <summary>
        /// xUnit passes in the collection's shared site, so data left by other tests can be
        /// present.
        /// </summary>
        public CaptureAdministrationTests(SiteFixture site)
        {
            _site = site;
        }

        [Fact, HappyPath]
        public async Task ScanProfilesSavedByTheAdministratorAreOfferedToUsers()
        {
            // Fresh ids let the assertions pick out this run's profiles from any others on the
            // shared site.
            var colour = Guid.NewGuid();
            var grey = Guid.NewGuid();
            // The doubled braces are literal braces in the interpolated JSON; Colour is the
            // default, double sided at 300 dpi, and Grey has no duplex value at 200 dpi.
            var profiles = $"[{{\"id\":\"{colour}\",\"name\":\"Colour\",\"default\":true,\"scanSettings\":{{\"colour\":\"Colour\",\"duplex\":\"DoubleSided\",\"dpi\":300}}}}," +
                           $"{{\"id\":\"{grey}\",\"name\":\"Grey\",\"scanSettings\":{{\"colour\":\"Greyscale\",\"dpi\":200}}}}]";
            // The PUT answers with the saved list, in the order it was sent.
            using (var admin = _site.SignedIn(SiteFixture.Administrator))
            using (var saved = await admin.PutAsync("administration/capture/scanProfiles", new StringContent(profiles, Encoding.UTF8, "application/json")))
                Assert.Equal(new[] { "Colour", "Grey" }, JArray.Parse(await saved.Content.ReadAsStringAsync()).Select(p => (string)p["name"]));

            using (var alice = _site.SignedIn("alice"))
            {
                // Other profiles may be present, so only the two ids created here are counted.
                Assert.Equal(2, JArray.Parse(await alice.GetStringAsync("api/scanprofiles/profiles")).Count(p => (Guid)p["id"] == colour || (Guid)p["id"] == grey));
                Assert.Equal("Grey", (string)JObject.Parse(await alice.GetStringAsync($"api/scanprofiles/profiles/{grey}"))["name"]);
                var settings = JObject.Parse(await alice.GetStringAsync($"api/scanprofiles/profiles/{colour}/settings"));
                // Enum values come back camel-cased, "Colour" as "colour" and "DoubleSided" as
                // "doubleSided", while dpi 300 reads as "300" through the string cast.
                Assert.Equal(new[] { "colour", "doubleSided", "300" }, new[] { (string)settings["colour"], (string)settings["duplex"], (string)settings["dpi"] });

                // A malformed id answers 400, an unknown one 404, and a write by a
                // non-administrator 401.
                Assert.Equal(HttpStatusCode.BadRequest, (await alice.GetAsync("api/scanprofiles/profiles/not-a-guid")).StatusCode);
                Assert.Equal(HttpStatusCode.NotFound, (await alice.GetAsync($"api/scanprofiles/profiles/{Guid.NewGuid()}/settings")).StatusCode);
                Assert.Equal(HttpStatusCode.Unauthorized, (await alice.PutAsync("administration/capture/scanProfiles", new StringContent("[]", Encoding.UTF8, "application/json"))).StatusCode);
            }
        }

        [Fact, HappyPath]
        public async Task PoolsAndDevicesAreListedForTheAdministrator()
        {
            var pools = new[] { Guid.NewGuid(), Guid.NewGuid() };
            // The connection opens the site's own throughput database file, so the rows go where
            // the administration reads them.
            using (var database = new SqliteConnection($"Data Source={Path.Combine(_site.SiteDirectory, "App_Data", "_internal", "capture", "throughput.db3")}"))
            {
                database.Open();
                var insert = database.CreateCommand();
                // Pool a expired in 2020 with 120 of 500 used; pool b runs to 2099 with nothing
                // used; both share one random licence id.
                insert.CommandText = "INSERT INTO Pools (Id, License, Expiry, Quota, Consumed) VALUES (@a, @l, '2020-06-30', 500, 120), (@b, @l, '2099-06-30', 1000, 0)";
                insert.Parameters.AddWithValue("@a", pools[0].ToString());
                insert.Parameters.AddWithValue("@b", pools[1].ToString());
                insert.Parameters.AddWithValue("@l", Guid.NewGuid().ToString());
                insert.ExecuteNonQuery();
            }

            using (var admin = _site.SignedIn(SiteFixture.Administrator))
            {
                // Without expired=true neither pool is listed, not even the one dated 2099.
                Assert.DoesNotContain(JObject.Parse(await admin.GetStringAsync("administration/capture/throughput/pools"))["pools"], p => pools.Contains((Guid)p["id"]));
                // The filter keeps the response's order, so listed[0] is the first pool inserted.
                var listed = JObject.Parse(await admin.GetStringAsync("administration/capture/throughput/pools?expired=true"))["pools"].Where(p => pools.Contains((Guid)p["id"])).ToArray();
                Assert.Equal(new[] { 500, 1000 }, listed.Select(p => (int)p["quota"]));
                // The Consumed column comes back as "used".
                Assert.Equal(120, (int)listed[0]["used"]);
                Assert.All(listed, pool => Assert.True((bool)pool["expired"]));

                var devices = JObject.Parse(await admin.GetStringAsync("administration/capture/devices"));
                // With no licence the device limit is 0.
                Assert.Equal(0, (int)devices["limit"]);
                // Deleting an unknown device id and a malformed one both answer 500.
                Assert.Equal(HttpStatusCode.InternalServerError, (await admin.DeleteAsync($"administration/capture/devices/{Guid.NewGuid()}")).StatusCode);
                Assert.Equal(HttpStatusCode.InternalServerError, (await admin.DeleteAsync("administration/capture/devices/not-a-guid")).StatusCode);
            }

            // Only the administrator may list devices.
            using (var alice = _site.SignedIn("alice"))
                Assert.Equal(HttpStatusCode.Unauthorized, (await alice.GetAsync("administration/capture/devices")).StatusCode);
        }
    }
}
