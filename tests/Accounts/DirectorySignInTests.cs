/*
 * Runs the directory sign-in checks through the running site against the DirectoryServer fixture
 * that the class shares. withDirectory switches the site's provider to the directory using the
 * fixture's address, binding account and base OU, and hands the administrator's client to the
 * test. In finally it switches back to local users, because the provider applies site-wide and the
 * other tests in the "site" collection sign in local users. The tests sign directory users in,
 * search them, grant page rights through directory groups and test bindings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json.Linq;
using PriraTor.Libraries.Testing.Shared;
using WelroMex.Tests.Harness;
using Xunit;

namespace WelroMex.Tests.Accounts
{
    /// <summary>
    /// The directory sign-in through the running site, with its authentication settings pointed at slapd
    /// (tools/start-directory) for each test and back to local users after it.
    /// </summary>
    [Collection("site")]
    public class DirectorySignInTests : IClassFixture<DirectoryServer>
    {
        private readonly SiteFixture _site;
        private readonly DirectoryServer _directory;

        public DirectorySignInTests(SiteFixture site, DirectoryServer directory)
        {
            _site = site;
            _directory = directory;
        }

        private static (HttpStatusCode status, string body) post(HttpClient client, string url, object json)
        {
            using (var response = client.PostAsync(url, new StringContent(JObject.FromObject(json).ToString(), Encoding.UTF8, "application/json")).GetAwaiter().GetResult())
                return (response.StatusCode, response.Content.ReadAsStringAsync().GetAwaiter().GetResult());
        }

        /// <summary>
        /// GetStringAsync throws on a non-success status, so this helper serves only calls expected
        /// to succeed; calls whose status matters go through post.
        /// </summary>
        private static string get(HttpClient client, string url) => client.GetStringAsync(url).GetAwaiter().GetResult();

        /// <summary>
        /// Each value defaults to the fixture's, so a test changes just the one value it checks; a
        /// null server falls back to the fixture's address.
        /// </summary>
        private object settings(string server = null, string password = DirectoryServer.BindingPassword, string username = DirectoryServer.BindingUsername) =>
            new { provider = "activeDirectory", serverAddress = server ?? _directory.Address, bindingUsername = username, bindingPassword = password, baseOU = DirectoryServer.BaseOU };

        /// <summary>
        /// Runs the test as the administrator with the site signing in against the directory.
        /// </summary>
        private void withDirectory(Action<HttpClient> test)
        {
            // The administrator signs in while local users are still the provider, and this same
            // client goes on being used after the switch.
            using (var admin = _site.SignedIn(SiteFixture.Administrator))
                try
                {
                    // The switch is asserted inside try, so local users are restored even when
                    // switching fails.
                    Assert.Equal(HttpStatusCode.OK, post(admin, "administration/authentication/settings/provider", settings()).status);
                    test(admin);
                }
                finally
                {
                    post(admin, "administration/authentication/settings/provider", new { provider = "localUsers" });
                }
        }

        [Fact, HappyPath]
        public void DirectoryUsersSignInWithTheirGroups() => withDirectory(admin =>
        {
            using (var carol = _site.SignedIn("carol"))
            {
                var account = JObject.Parse(get(carol, "api/account"));
                Assert.Equal("carol@example.org", (string)account["email"]);
                // Groups come back in the order "scanners,managers" as the site reports them for
                // this user.
                Assert.Equal("scanners,managers", string.Join(",", account["groups"]));
                Assert.Contains("Carol Jones", get(carol, "Account/Info"));
            }
        });

        [Fact]
        public void TheDirectoryRefusesWrongPasswordsDisabledAndLocalAccounts() => withDirectory(admin =>
        {
            // A wrong directory password gets the same message as a wrong local one.
            var wrong = new FormUrlEncodedContent(new[] { new KeyValuePair<string, string>("Username", "carol"), new KeyValuePair<string, string>("Password", "wrong") });
            using (var refused = _site.Client.PostAsync("Account/Login", wrong).GetAwaiter().GetResult())
                Assert.Contains("Incorrect username and password", refused.Content.ReadAsStringAsync().Result);
            // erin's account is disabled; alice is a local user, unknown to the directory.
            Assert.Throws<InvalidOperationException>(() => _site.SignedIn("erin"));
            Assert.Throws<InvalidOperationException>(() => _site.SignedIn("alice"));
        });

        [Fact, HappyPath]
        public void DirectoryGroupsGrantPagePermissions() => withDirectory(admin =>
        {
            var page = "directory" + Guid.NewGuid().ToString("N").Substring(0, 8);
            object role(string id) => new[] { new { principal = new { type = "role", id }, grant = true } };
            // Rights are granted by directory group: "managers" members may use the page and
            // "scanners" members may manage it.
            Assert.Equal(HttpStatusCode.OK, post(admin, "api/administration/forms/page", new { id = page, name = page, fields = new object[0], sharing = new { links = new object[0] }, permissions = new { requiresAuthentication = true, users = role("managers"), managers = role("scanners") } }).status);
            using (var carol = _site.SignedIn("carol"))
            using (var dave = _site.SignedIn("dave"))
            {
                // This user is in "scanners", so the management summary answers 200.
                Assert.Equal(HttpStatusCode.OK, carol.GetAsync($"api/page/forms/{page}/management/summary").Result.StatusCode);
                // This user is in "managers" only, so the summary is forbidden, yet the page still
                // appears on their home page.
                Assert.Equal(HttpStatusCode.Forbidden, dave.GetAsync($"api/page/forms/{page}/management/summary").Result.StatusCode);
                Assert.Contains(page, get(dave, ""));
            }

            // Role queries reach the directory groups too, and "SCAN" finds "scanners" regardless
            // of case.
            var roles = JArray.Parse(post(admin, "api/administration/permissions/query", new { types = new[] { "role" }, terms = new[] { new { term = "SCAN" } } }).body);
            Assert.Equal("role:scanners", string.Join(",", roles.Select(e => e["type"] + ":" + e["id"])));
        });

        [Fact, HappyPath]
        public void UserSearchFindsDirectoryUsers() => withDirectory(admin =>
        {
            string search(object filter) => string.Join(",", JObject.Parse(post(admin, "api/users/search", filter).body)["users"].Select(u => (string)u["id"]));
            // The disabled account and the service account without mail are left out.
            Assert.Equal("carol,dave", search(new { }));
            // The term matches regardless of case.
            Assert.Equal("carol", search(new { term = "CAR" }));
            // The role filter takes the group's full distinguished name.
            Assert.Equal("carol,dave", search(new { role = "CN=managers,OU=groups,DC=example,DC=org" }));
            // A fragment of the address is enough for the e-mail filter.
            Assert.Equal("dave", search(new { email = "dave@" }));
            // A term holding LDAP filter characters yields an empty list rather than a failure.
            Assert.Equal("", search(new { term = "a*)(" }));
            var carol = JObject.Parse(post(admin, "api/users/search", new { id = "carol" }).body)["users"].Single();
            // The result gives the display name and the group names for the user.
            Assert.Equal("Carol Jones|scanners,managers", carol["name"] + "|" + string.Join(",", carol["roles"]));
        });

        [Fact, HappyPath]
        public void TheProviderTestBindsWithTheGivenAccount() => withDirectory(admin =>
        {
            const string test = "administration/authentication/settings/provider/test";
            Assert.Equal("true", post(admin, test, settings()).body);
            // A wrong password makes the binding test report false.
            Assert.Equal("false", post(admin, test, settings(password: "wrong")).body);
            // A disabled account is refused as the binding account even with its right password.
            Assert.Equal("false", post(admin, test, settings(username: "CN=Erin Brown,OU=people,DC=example,DC=org", password: "erin-pass")).body);
            // No server answers at the address: the test fails with the service error.
            Assert.Equal(HttpStatusCode.InternalServerError, post(admin, test, settings("127.0.0.1:" + SiteFixture.freePort())).status);
        });
    }
}
