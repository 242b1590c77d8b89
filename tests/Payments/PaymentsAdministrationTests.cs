/*
 * Exercises the payment administration API of the running site through one signed-in administrator
 * client, which Dispose releases. Send builds each request on the Api prefix, serializes an
 * optional body as JSON and waits for the answer synchronously. It returns the status, the reason
 * phrase, and the body, parsed as JSON when it starts with a brace or bracket and otherwise kept
 * as text. Instance looks up one instance by id in the full list and gives null when it is absent.
 * Created names carry a short random tag so this class's instances can be told apart on the shared
 * site.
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

namespace WelroMex.Tests.Payments
{
    /// <summary>
    /// Payment providers administration (api/administration/payment) through the running site.
    /// </summary>
    [Collection("site")]
    public class PaymentsAdministrationTests : IDisposable
    {
        private const string Api = "api/administration/payment/";
        private readonly HttpClient _admin;
        private readonly string _tag = Guid.NewGuid().ToString("N").Substring(0, 8);

        public PaymentsAdministrationTests(SiteFixture site)
        {
            _admin = site.SignedIn(SiteFixture.Administrator);
        }

        public void Dispose() => _admin.Dispose();

        private (HttpStatusCode Status, JToken Body, string Reason) Send(HttpMethod method, string url, object body = null)
        {
            var request = new HttpRequestMessage(method, Api + url) { Content = body == null ? null : new StringContent(JToken.FromObject(body).ToString(), Encoding.UTF8, "application/json") };
            using (var response = _admin.SendAsync(request).GetAwaiter().GetResult())
            {
                var text = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                // A body that starts with neither { nor [ becomes a JToken string value, so error
                // texts and empty bodies are still returned.
                return (response.StatusCode, text.StartsWith("{") || text.StartsWith("[") ? JToken.Parse(text) : text, response.ReasonPhrase);
            }
        }

        /// <summary>
        /// The list is fetched anew on every call, so it reflects changes made just before;
        /// SingleOrDefault throws if two entries share the id.
        /// </summary>
        private JToken Instance(string id) => ((JArray)Send(HttpMethod.Get, "instances").Body).SingleOrDefault(i => (string)i["id"] == id);

        /// <summary>
        /// Each setting is sent as an id with a one-element value array, the shape read back below
        /// as ["value"][0].
        /// </summary>
        private static object Setting(string id, string value) => new { id, value = new[] { value } };

        [Fact, HappyPath]
        public void ProviderInstancesAreCreatedUpdatedSwitchedAndRemoved()
        {
            // The test provider takes no settings; the gateway provider is given all four settings
            // its template lists.
            var test = Send(HttpMethod.Post, "instances", new { name = "Counter " + _tag, description = "front desk", providerId = "prirator-test", settings = new object[0] }).Body;
            var gateway = Send(HttpMethod.Post, "instances", new { name = "Gateway " + _tag, providerId = "merchantwarrior",
                settings = new[] { Setting("merchantUUID", "m-1"), Setting("apiKey", "key"), Setting("apiPassphrase", "phrase"), Setting("environment", "sandbox") } }).Body;
            Assert.Equal("front desk", (string)test["description"]);
            Assert.True((bool)gateway["enabled"]);
            var id = (string)test["id"];

            var configuration = Send(HttpMethod.Get, "instances/" + gateway["id"]).Body;
            Assert.Equal("merchantwarrior", (string)configuration["providerId"]);
            Assert.Equal("m-1", (string)configuration["settings"].Single(s => (string)s["id"] == "merchantUUID")["value"][0]);

            // An update answers 200, and the new name shows in the list that Instance reads.
            Assert.Equal(HttpStatusCode.OK, Send(HttpMethod.Put, "instances/" + id, new { name = "Desk " + _tag, description = "renamed", settings = new object[0] }).Status);
            Assert.Equal("Desk " + _tag, (string)Instance(id)["name"]);

            // Enabling is its own resource: DELETE on instances/{id}/enabled switches the instance
            // off and PUT switches it back on, each answering 200.
            Assert.Equal(HttpStatusCode.OK, Send(HttpMethod.Delete, $"instances/{id}/enabled").Status);
            Assert.False((bool)Instance(id)["enabled"]);
            Assert.Equal(HttpStatusCode.OK, Send(HttpMethod.Put, $"instances/{id}/enabled").Status);
            Assert.True((bool)Instance(id)["enabled"]);

            // Deleting answers 204 and removes only that instance; the renamed test instance is
            // still listed.
            Assert.Equal(HttpStatusCode.NoContent, Send(HttpMethod.Delete, "instances/" + gateway["id"]).Status);
            Assert.Null(Instance((string)gateway["id"]));
            Assert.NotNull(Instance(id));
        }

        [Fact, HappyPath]
        public void ProviderTypesGiveTheirSettingsAndCapabilities()
        {
            var providers = (JArray)Send(HttpMethod.Get, "providers").Body;
            // The assertion compares the ids in order, so both the set and the order of providers
            // the server lists must match exactly.
            Assert.Equal(new[] { "prirator-test", "merchantwarrior" }, providers.Select(p => (string)p["id"]));

            var template = Send(HttpMethod.Get, "providers/merchantwarrior/template").Body;
            Assert.Equal(new[] { "merchantUUID", "apiKey", "apiPassphrase", "environment" }, template["settings"].Select(s => (string)s["id"]));
            // The test provider's template has an empty settings list, matching the empty settings
            // it was created with above.
            Assert.Empty(Send(HttpMethod.Get, "providers/prirator-test/template").Body["settings"]);

            var capabilities = Send(HttpMethod.Get, "providers/prirator-test/capabilities").Body;
            Assert.Equal("charge", (string)capabilities["capabilities"][0]["id"]);
            Assert.Equal(HttpStatusCode.NotFound, Send(HttpMethod.Get, "providers/unknown/template").Status);
        }

        [Fact, HappyPath]
        public void TransactionsAreListedAndAnUnknownOneFails()
        {
            var list = Send(HttpMethod.Get, "transactions?skip=0&take=10").Body;
            // Count is checked against the number of entries actually returned in this page of at
            // most ten.
            Assert.Equal((int)list["count"], list["transactions"].Count());

            // The detail handler maps the query's answer unchecked: an unknown id fails on the server.
            Assert.Equal(HttpStatusCode.InternalServerError, Send(HttpMethod.Get, "transactions/" + Guid.NewGuid()).Status);
            // An id that does not parse as a GUID gets 400 rather than the 500 above.
            Assert.Equal(HttpStatusCode.BadRequest, Send(HttpMethod.Get, "transactions/not-an-id").Status);
        }

        [Fact]
        public void InstanceMistakesAreRefused()
        {
            var missing = Send(HttpMethod.Post, "instances", new { name = "No key", providerId = "merchantwarrior", settings = new[] { Setting("merchantUUID", "m-1") } });
            // Validation failures answer 400 with the message in the reason phrase, which is why
            // Send returns ReasonPhrase; apiKey is the first required setting absent here.
            Assert.Equal((HttpStatusCode.BadRequest, "Missing setting - apiKey"), (missing.Status, missing.Reason));
            var unknown = Send(HttpMethod.Post, "instances", new { name = "Nowhere", providerId = "nowhere", settings = new object[0] });
            Assert.Equal((HttpStatusCode.BadRequest, "Provider nowhere is not a valid provider"), (unknown.Status, unknown.Reason));

            // A well-formed GUID that names no instance gives 404 for read, update and enable
            // alike, while a malformed id gives 400.
            var nobody = Guid.NewGuid();
            Assert.Equal(HttpStatusCode.NotFound, Send(HttpMethod.Get, "instances/" + nobody).Status);
            Assert.Equal(HttpStatusCode.NotFound, Send(HttpMethod.Put, "instances/" + nobody, new { name = "x", settings = new object[0] }).Status);
            Assert.Equal(HttpStatusCode.NotFound, Send(HttpMethod.Put, $"instances/{nobody}/enabled").Status);
            Assert.Equal(HttpStatusCode.BadRequest, Send(HttpMethod.Get, "instances/not-an-id").Status);
            // Neither refused creation left an instance behind in the list.
            Assert.DoesNotContain((JArray)Send(HttpMethod.Get, "instances").Body, i => (string)i["name"] == "No key" || (string)i["name"] == "Nowhere");
        }
    }
}
