/*
 * Drives the accounts features through the running site over HTTP, with one SiteFixture shared
 * across the "site" collection. Each test gets clients signed in through the fixture and disposes
 * them with using. The send helper turns an object into JSON, adds headers unchecked and blocks on
 * the async calls, returning the status and body as a tuple. Data a test creates gets a unique
 * name so repeated runs against the shared site don't clash. A test that changes a site-wide
 * setting sets it back in finally, because the other tests in the collection rely on the defaults.
 */
using System;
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
    /// The accounts jobs through the running site: sign-in, keys, templates, local users, authentication
    /// settings, permission and user searches, capture tokens and the Web API's authentication filters.
    /// </summary>
    [Collection("site")]
    public class AccountsSiteTests
    {
        private readonly SiteFixture _site;

        public AccountsSiteTests(SiteFixture site)
        {
            _site = site;
        }

        /// <summary>
        /// A string body is sent as it is, and any other object goes through JObject.FromObject, so
        /// it must map to a JSON object. TryAddWithoutValidation lets each header value through
        /// without format checks. GetResult rethrows the original exception rather than an
        /// AggregateException, and the response is disposed once its body has been read.
        /// </summary>
        private static (HttpStatusCode status, string body) send(HttpClient client, HttpMethod method, string url, object json = null, params (string name, string value)[] headers)
        {
            var request = new HttpRequestMessage(method, url);
            if (json != null)
                request.Content = new StringContent(json as string ?? JObject.FromObject(json).ToString(), Encoding.UTF8, "application/json");
            foreach (var (name, value) in headers)
                request.Headers.TryAddWithoutValidation(name, value);
            using (var response = client.SendAsync(request).GetAwaiter().GetResult())
                return (response.StatusCode, response.Content.ReadAsStringAsync().GetAwaiter().GetResult());
        }

        private static (HttpStatusCode status, string body) get(HttpClient client, string url, params (string, string)[] headers) => send(client, HttpMethod.Get, url, null, headers);

        /// <summary>
        /// Appends the first eight hex digits of a new GUID, so "user" becomes something like
        /// "user3f2a9c1b"; the name stays short yet differs from run to run.
        /// </summary>
        private static string unique(string name) => name + Guid.NewGuid().ToString("N").Substring(0, 8);

        /// <summary>
        /// Posts a forms page with no fields or sharing links that requires authentication, and
        /// asserts OK. The users and managers lists default to empty arrays, and each entry is a
        /// principal with a grant flag.
        /// </summary>
        private static void createFormsPage(HttpClient admin, string id, object[] users = null, object[] managers = null) =>
            Assert.Equal(HttpStatusCode.OK, send(admin, HttpMethod.Post, "api/administration/forms/page", new { id, name = id, fields = new object[0], sharing = new { links = new object[0] }, permissions = new { requiresAuthentication = true, users = users ?? new object[0], managers = managers ?? new object[0] } }).status);

        [Fact, HappyPath]
        public void SignInShowsTheAccountAndSignOutEndsIt()
        {
            var wrong = new FormUrlEncodedContent(new[] { new System.Collections.Generic.KeyValuePair<string, string>("Username", "alice"), new System.Collections.Generic.KeyValuePair<string, string>("Password", "wrong") });
            using (var refused = _site.Client.PostAsync("Account/Login", wrong).GetAwaiter().GetResult())
            {
                // A failed sign-in answers 200 and renders the login page again with the message,
                // rather than returning 401.
                Assert.Equal(HttpStatusCode.OK, refused.StatusCode);
                Assert.Contains("Incorrect username and password", refused.Content.ReadAsStringAsync().Result);
            }

            using (var alice = _site.SignedIn("alice"))
            {
                var info = get(alice, "Account/Info");
                // The e-mail address and group shown come from the site's data for that user.
                Assert.Contains("alice@example.org", info.body);
                Assert.Contains("clerks", info.body);
                var current = JObject.Parse(get(alice, "api/account").body);
                Assert.Equal("alice", (string)current["id"]);
                Assert.Equal(HttpStatusCode.OK, get(alice, "Account/Templates").status);
                // Signing off answers with a redirect. Afterwards the API reports the caller as
                // unauthenticated, and the Info page redirects instead of showing the account.
                Assert.Equal(HttpStatusCode.Redirect, get(alice, "Account/LogOff").status);
                Assert.False((bool)JObject.Parse(get(alice, "api/account").body)["authenticated"]);
                Assert.Equal(HttpStatusCode.Redirect, get(alice, "Account/Info").status);
            }
        }

        [Fact, HappyPath]
        public void ApplicationKeysSignInToTheApiUntilDeleted()
        {
            using (var bob = _site.SignedIn("bob"))
            using (var alice = _site.SignedIn("alice"))
            {
                // CreateToken answers with a redirect. The key it made is then read back as the
                // first entry of the key list and must appear on the Applications page.
                Assert.Equal(HttpStatusCode.Redirect, get(bob, "Account/CreateToken").status);
                var page = get(bob, "Account/Applications").body;
                var pageKey = (string)JArray.Parse(get(bob, "api/account/applications").body)[0]["id"];
                Assert.Contains(pageKey, page);
                // A client with no sign-in of its own passes the key in an Authorization header
                // with the "Key" scheme and is treated as the key's owner.
                Assert.Equal("bob", (string)JObject.Parse(get(_site.Client, "api/account", ("Authorization", "Key " + pageKey)).body)["id"]);

                // A key needs a name: an empty one is refused with 400.
                Assert.Equal(HttpStatusCode.BadRequest, send(bob, HttpMethod.Post, "api/account/applications", new { name = "" }).status);
                var key = (string)JObject.Parse(send(bob, HttpMethod.Post, "api/account/applications", new { name = "phone" }).body)["id"];
                // A new key replaces the one the user held.
                Assert.Equal(HttpStatusCode.Unauthorized, get(_site.Client, "api/account", ("Authorization", "Key " + pageKey)).status);

                // Deleting another user's key answers 500, as does deleting an unknown key through
                // the page route; neither removes anything.
                Assert.Equal(HttpStatusCode.InternalServerError, send(alice, HttpMethod.Delete, "api/account/applications/" + key).status);
                Assert.Equal(HttpStatusCode.InternalServerError, get(bob, "Account/DeleteToken?key=unknown").status);
                // Once the owner deletes the key, it no longer signs in, and the owner's key list
                // is the empty JSON array.
                Assert.Equal(HttpStatusCode.NoContent, send(bob, HttpMethod.Delete, "api/account/applications/" + key).status);
                Assert.Equal(HttpStatusCode.Unauthorized, get(_site.Client, "api/account/applications", ("Authorization", "Key " + key)).status);
                Assert.Equal("[]", get(bob, "api/account/applications").body);
            }
        }

        [Fact, HappyPath]
        public void TemplatesAreListedPerPageForTheirOwnerOnly()
        {
            var pageId = unique("form");
            using (var admin = _site.SignedIn(SiteFixture.Administrator))
            using (var alice = _site.SignedIn("alice"))
            using (var bob = _site.SignedIn("bob"))
            {
                createFormsPage(admin, pageId);
                var first = (string)JObject.Parse(send(alice, HttpMethod.Post, "api/account/templates", new { pageId, name = "first" }).body)["id"];
                send(alice, HttpMethod.Post, "api/account/templates", new { pageId, name = "second" });
                // A template for a page that does not exist is refused with 500.
                Assert.Equal(HttpStatusCode.InternalServerError, send(alice, HttpMethod.Post, "api/account/templates", new { pageId = "no-such-page", name = "x" }).status);

                // Templates come grouped per page; this picks the group for the page created
                // above.
                JToken templates(HttpClient user) => JArray.Parse(get(user, "api/account/templates").body).First(p => (string)p["id"] == pageId)["templates"];
                Assert.Equal(2, templates(alice).Count());
                // Another user sees the same page with no templates, because templates are listed
                // for their owner only.
                Assert.Empty(templates(bob));

                // Only the owner may delete a template: the other user gets 500, and the template
                // stays until its owner deletes it.
                Assert.Equal(HttpStatusCode.InternalServerError, send(bob, HttpMethod.Delete, "api/account/templates/" + first).status);
                Assert.Equal(HttpStatusCode.NoContent, send(alice, HttpMethod.Delete, "api/account/templates/" + first).status);
                Assert.Equal("second", (string)templates(alice).Single()["name"]);
            }
        }

        [Fact, HappyPath]
        public void LocalUsersAreAdministeredAndSignIn()
        {
            var name = unique("user");
            using (var admin = _site.SignedIn(SiteFixture.Administrator))
            using (var alice = _site.SignedIn("alice"))
            {
                Assert.Equal(HttpStatusCode.OK, send(admin, HttpMethod.Post, "administration/localusers", new { userName = name, password = name + "-pass", emailAddress = name + "@example.org" }).status);
                // The duplicate check ignores case: the same name in upper case is refused with
                // 400 and an "already exists" message.
                var duplicate = send(admin, HttpMethod.Post, "administration/localusers", new { userName = name.ToUpperInvariant(), password = "x" });
                Assert.Equal(HttpStatusCode.BadRequest, duplicate.status);
                Assert.Contains("already exists", duplicate.body);
                // The PUT is addressed by the current user name; here it changes only the e-mail
                // address.
                Assert.Equal(HttpStatusCode.OK, send(admin, HttpMethod.Put, "administration/localusers/" + name, new { userName = name, emailAddress = name + "@new.example.org" }).status);
                // Updating a user that does not exist answers 400.
                Assert.Equal(HttpStatusCode.BadRequest, send(admin, HttpMethod.Put, "administration/localusers/nobody-" + name, new { userName = "x" }).status);
                Assert.Contains(name + "@new.example.org", get(admin, "administration/localusers").body);
                // A user without the administrator role is refused with 401.
                Assert.Equal(HttpStatusCode.Unauthorized, get(alice, "administration/localusers").status);

                // The new account can sign in, and the API shows the e-mail address from the
                // update.
                using (var user = _site.SignedIn(name))
                    Assert.Equal(name + "@new.example.org", (string)JObject.Parse(get(user, "api/account").body)["email"]);

                Assert.Equal(HttpStatusCode.NoContent, send(admin, HttpMethod.Delete, "administration/localusers/" + name).status);
                Assert.Equal(HttpStatusCode.InternalServerError, send(admin, HttpMethod.Delete, "administration/localusers/" + name).status);
                // The second delete fails with 500, and SignedIn throws InvalidOperationException
                // because the removed account can no longer sign in.
                Assert.Throws<InvalidOperationException>(() => _site.SignedIn(name));
            }
        }

        [Fact, HappyPath]
        public void ALocalUserRenamedWhileGivenAPasswordSignsInUnderTheNewName()
        {
            var name = unique("user");
            var renamed = unique("renamed");
            using (var admin = _site.SignedIn(SiteFixture.Administrator))
            {
                Assert.Equal(HttpStatusCode.OK, send(admin, HttpMethod.Post, "administration/localusers", new { userName = name, password = name + "-pass" }).status);
                // The user is renamed and given a new password in one PUT that is addressed by the
                // old name.
                Assert.Equal(HttpStatusCode.OK, send(admin, HttpMethod.Put, "administration/localusers/" + name, new { userName = renamed, password = renamed + "-pass" }).status);
                using (var user = _site.SignedIn(renamed))
                    Assert.Equal(renamed, (string)JObject.Parse(get(user, "api/account").body)["id"]);
                // The old name is gone from the list, so the rename replaced the account rather
                // than copying it.
                Assert.DoesNotContain(name, get(admin, "administration/localusers").body);
            }
        }

        [Fact, HappyPath]
        public void AuthenticationSettingsGiveServiceKeysAndPasswordRules()
        {
            var key = unique("service");
            using (var admin = _site.SignedIn(SiteFixture.Administrator))
            using (var alice = _site.SignedIn("alice"))
            {
                var settings = JObject.Parse(get(admin, "administration/authentication/settings").body);
                // The site starts out with local users as its authentication provider.
                Assert.Equal("localUsers", (string)settings["provider"]);
                Assert.Equal("", (string)settings["bindingPassword"]);
                Assert.Equal(HttpStatusCode.Unauthorized, get(alice, "administration/authentication/settings").status);

                // The posted service key is echoed back in the response as the current key.
                Assert.Equal(key, (string)JObject.Parse(send(admin, HttpMethod.Post, "administration/authentication/settings/keys", new { serviceKey = key }).body)["serviceKey"]);
                var service = JObject.Parse(get(_site.Client, "api/account", ("Authorization", "Key " + key)).body);
                // The service key signs in as a fixed account whose id is "Service User".
                Assert.Equal("Service User", (string)service["id"]);
                // With the impersonation header, the service key acts as the named user.
                Assert.Equal("alice", (string)JObject.Parse(get(_site.Client, "api/account", ("Authorization", "Key " + key), ("X-EWA-Impersonate", "alice")).body)["id"]);
                // Only a service account or a capture device may act as another user.
                Assert.Equal("alice", (string)JObject.Parse(get(alice, "api/account", ("X-EWA-Impersonate", "bob")).body)["id"]);

                // The provider test answers with a bare JSON boolean, which for local users is
                // false.
                Assert.Equal("false", send(admin, HttpMethod.Post, "administration/authentication/settings/provider/test", new { provider = "localUsers" }).body);
                try
                {
                    // Password complexity applies to the whole site. The finally below turns it
                    // off again, because later tests create users with simple passwords such as
                    // "x".
                    Assert.Equal(HttpStatusCode.OK, send(admin, HttpMethod.Post, "administration/authentication/settings/provider", new { provider = "localUsers", enforcePasswordComplexity = true }).status);
                    // Eight lowercase letters cover a single character class, so the password
                    // fails the three-class rule.
                    var weak = send(admin, HttpMethod.Post, "administration/localusers", new { userName = unique("weak"), password = "abcdefgh" });
                    Assert.Equal(HttpStatusCode.BadRequest, weak.status);
                    Assert.Contains("must contain 3 of the following", weak.body);
                }
                finally
                {
                    send(admin, HttpMethod.Post, "administration/authentication/settings/provider", new { provider = "localUsers", enforcePasswordComplexity = false });
                }
            }
        }

        [Fact, HappyPath]
        public void PermissionQueriesAndUserSearchesFindUsersAndRoles()
        {
            using (var admin = _site.SignedIn(SiteFixture.Administrator))
            using (var alice = _site.SignedIn("alice"))
            {
                // The term "CLER" finds the "clerks" role, so matching ignores case; with types
                // limited to role, no users come back.
                var roles = JArray.Parse(send(admin, HttpMethod.Post, "api/administration/permissions/query", new { types = new[] { "role" }, terms = new[] { new { term = "CLER" } } }).body);
                Assert.Equal("role:clerks", string.Join(",", roles.Select(e => e["type"] + ":" + e["id"])));
                // A null term is accepted and answered with 200 rather than an error.
                Assert.Equal(HttpStatusCode.OK, send(admin, HttpMethod.Post, "api/administration/permissions/query", new { types = new[] { "role" }, terms = new[] { new { term = (string)null } } }).status);
                // Without a types filter, the result for "ali" holds the matching user and nothing
                // else.
                var users = JArray.Parse(send(admin, HttpMethod.Post, "api/administration/permissions/query", new { terms = new[] { new { term = "ali" } } }).body);
                Assert.Equal("user:alice", string.Join(",", users.Select(e => e["type"] + ":" + e["id"])));
                // Non-administrators are refused with 401 before any query runs.
                Assert.Equal(HttpStatusCode.Unauthorized, send(alice, HttpMethod.Post, "api/administration/permissions/query", new { }).status);

                // A user without an e-mail address is no match for an e-mail search.
                send(admin, HttpMethod.Post, "administration/localusers", new { userName = unique("nomail"), password = "x" });
                // Joins the ids of the users returned for a filter with commas; no match gives an
                // empty string.
                string search(object filter) => string.Join(",", JObject.Parse(send(admin, HttpMethod.Post, "api/users/search", filter).body)["users"].Select(u => (string)u["id"]));
                // Among the site's users, the role filter finds exactly the one in "clerks".
                Assert.Equal("alice", search(new { role = "clerks" }));
                Assert.Equal("bob", search(new { email = "bob@example.org" }));
                // An unknown id yields an empty list rather than an error.
                Assert.Equal("", search(new { id = "nobody" }));
                Assert.Equal(HttpStatusCode.Unauthorized, send(alice, HttpMethod.Post, "api/users/search", new { }).status);
            }
        }

        [Fact]
        public void CaptureTokensNeedTheAdministratorAndALicensedDevice()
        {
            using (var admin = _site.SignedIn(SiteFixture.Administrator))
            using (var alice = _site.SignedIn("alice"))
            {
                // No licence is shipped, so no device can be registered for a token.
                Assert.Equal(HttpStatusCode.NotFound, get(admin, "authorization/capture?serial=" + unique("SN")).status);
                // A user without the administrator role is refused with 401.
                Assert.Equal(HttpStatusCode.Unauthorized, get(alice, "authorization/capture?serial=SN-1").status);
            }
        }

        [Fact]
        public void TheApiRefusesUnknownCredentials()
        {
            // An anonymous call to the account endpoint succeeds but reports the caller as
            // unauthenticated, while the key list at 428 needs a signed-in caller.
            Assert.False((bool)JObject.Parse(get(_site.Client, "api/account").body)["authenticated"]);
            Assert.Equal(HttpStatusCode.Unauthorized, get(_site.Client, "api/account/applications").status);
            // Each of these schemes and headers carries an unknown value, and each is refused with
            // 401 rather than treated as anonymous.
            foreach (var header in new[] { ("Authorization", "EWA 0123456789"), ("X-Ewa-Session", "0123456789"), ("Authorization", "Basic YTpi"), ("Authorization", "Key unknown") })
                Assert.Equal(HttpStatusCode.Unauthorized, get(_site.Client, "api/account", header).status);
        }

        [Fact, HappyPath]
        public void FormsPagesFollowThePermissionsTheAdministrationSets()
        {
            var managed = unique("managed");
            var listed = unique("listed");
            using (var admin = _site.SignedIn(SiteFixture.Administrator))
            using (var alice = _site.SignedIn("alice"))
            using (var bob = _site.SignedIn("bob"))
            {
                // A grant of false makes the entry an explicit refusal, not just a missing grant.
                object entry(string user, bool grant = true) => new { principal = new { type = "user", id = user }, grant };
                // On the managed page, one user is refused as a user while the other is listed
                // only as a manager.
                createFormsPage(admin, managed, new[] { entry("alice", false) }, new[] { entry("bob") });
                createFormsPage(admin, listed, new[] { entry("alice") });
                Assert.Equal(HttpStatusCode.OK, get(bob, $"api/page/forms/{managed}/management/summary").status);
                // The refused user gets 403 rather than 401, since they are signed in but lack the
                // right.
                Assert.Equal(HttpStatusCode.Forbidden, get(alice, $"api/page/forms/{managed}/management/summary").status);

                // The home page lists the pages the user may view.
                var aliceHome = get(alice, "").body;
                var bobHome = get(bob, "").body;
                Assert.True(!aliceHome.Contains(managed) && aliceHome.Contains(listed));
                // The user listed as a manager sees the managed page on the home page but not the
                // page that lists only the other user. The refused user sees only the page that
                // lists them.
                Assert.True(bobHome.Contains(managed) && !bobHome.Contains(listed));
            }
        }
    }
}
