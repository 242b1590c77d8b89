/*
 * Checks the accounts rules in-process, without the running site. It covers three things: a
 * session cache's per-user lookup and invalidation, capture-device tokens issued through a handler
 * over hand-written registry and quota doubles, and page permissions resolved from an Autofac
 * container built around a settings model. The doubles throw NotSupportedException from every
 * member the checks should not reach, so an unexpected call fails the test. The session test
 * changes Thread.CurrentPrincipal and puts the previous principal back in finally, so later tests
 * in the shared collection see it unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Claims;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using Autofac;
using Microsoft.EntityFrameworkCore;
using PriraTor.Libraries.Testing.Serilog.XunitSink;
using PriraTor.Libraries.Testing.Shared;
using PriraTor.WebApps.Administration.Infrastructure.Models;
using PriraTor.WebApps.Administration.Infrastructure.Models.Pages;
using PriraTor.WebApps.Administration.Infrastructure.Models.Pages.Monitoring;
using PriraTor.WebApps.Administration.Infrastructure.Models.Pages.QuickLinks;
using PriraTor.WebApps.Authentication;
using PriraTor.WebApps.Authorization;
using PriraTor.WebApps.Authorization.Contracts.Pages.QuickLinks;
using PriraTor.WebApps.Capture;
using PriraTor.WebApps.Capture.Devices;
using PriraTor.WebApps.Indexing.ReadModel;
using PriraTor.WebApps.Licensing;
using WelroMex.API.Authentication.Requests;
using WelroMex.API.Authentication.Requests.Handlers;
using WelroMex.Authentication.Capture;
using WelroMex.Authorization;
using WelroMex.Session;
using Xunit;
using Xunit.Abstractions;

namespace WelroMex.Tests.Accounts
{
    /// <summary>
    /// The rules behind the accounts jobs, from behind the site: sessions, capture device tokens (whose
    /// devices need a licence that is not shipped) and the page permissions the administration sets.
    /// </summary>
    // In one collection with the other LoggerTest classes, so the global logger is the running test's.
    [Collection("site")]
    public class AccountsRuleTests : LoggerTest
    {
        public AccountsRuleTests(ITestOutputHelper output) : base(output)
        {
        }

        /// <summary>
        /// The non-empty authentication type "local" makes the identity authenticated. Name and
        /// NameIdentifier both carry the name, and each role becomes a Role claim, so user("x",
        /// "clerks") holds three claims and answers IsInRole("clerks") with true.
        /// </summary>
        private static ClaimsPrincipal user(string name, params string[] roles) =>
            new ClaimsPrincipal(new ClaimsIdentity(new[] { new Claim(ClaimTypes.Name, name), new Claim(ClaimTypes.NameIdentifier, name) }
                .Concat(roles.Select(r => new Claim(ClaimTypes.Role, r))), "local"));

        [Fact]
        public void SessionsServeOnlyTheirOwnUserUntilInvalidated()
        {
            var sessions = new CachedSessionService();
            var alice = user("alice");
            // Initiate without a token makes one up; the returned token is the only handle the
            // rest of the test uses.
            var token = sessions.Initiate(alice).Token;
            var before = Thread.CurrentPrincipal;
            try
            {
                // By default TryGet compares the session's owner with the current thread
                // principal, so the principal is set before each lookup.
                Thread.CurrentPrincipal = alice;
                // The comparison is by reference: the session must hand back the very principal
                // object given to Initiate.
                Assert.True(sessions.TryGet(token, out var session) && session.Principal == alice);
                Thread.CurrentPrincipal = user("bob");
                // A different authenticated user is refused the session even though the token is
                // right.
                Assert.False(sessions.TryGet(token, out _));
                // enforceUser: false skips the owner comparison, so the same lookup succeeds for
                // the other user.
                Assert.True(sessions.TryGet(token, out _, enforceUser: false));
                // A caller that signed in with nothing but the token gets its session.
                Thread.CurrentPrincipal = new ClaimsPrincipal(new ClaimsIdentity());
                Assert.True(sessions.TryGet(token, out _));

                // An explicit token passed to Initiate is used as the session's token unchanged.
                Assert.Equal("chosen", sessions.Initiate(alice, "chosen").Token);
                // Invalidating reports true only when a session was removed; the repeat call finds
                // nothing and reports false.
                Assert.True(sessions.Invalidate(token));
                Assert.False(sessions.Invalidate(token));
                Assert.False(sessions.TryGet(token, out _));
                // A null token is answered with false rather than an exception.
                Assert.False(sessions.TryGet(null, out _));
                // The session instance fetched before invalidation is itself marked invalid, so
                // holders of an old reference see it too.
                Assert.False(session.Valid);
            }
            finally
            {
                Thread.CurrentPrincipal = before;
            }
        }

        /// <summary>
        /// Keeps devices in a list. Lookups by id or serial use FirstOrDefault, so an unknown
        /// device comes back as null. Register always answers null, and TryRevoke throws.
        /// </summary>
        private class Registry : ICaptureDevicesService
        {
            public readonly List<Device> Devices = new List<Device>();
            public Task<IEnumerable<IDevice>> GetAll() => Task.FromResult(Devices.Cast<IDevice>());
            public Task<IDevice> Get(DeviceId id) => Task.FromResult<IDevice>(Devices.FirstOrDefault(d => (DeviceId)d.Guid == id));
            public Task<IDevice> ForSerial(string serial) => Task.FromResult<IDevice>(Devices.FirstOrDefault(d => d.Serial == serial));
            // Unlicensed: no new device is registered.
            public Task<IDevice> Register(string serial) => Task.FromResult<IDevice>(null);
            public Task<bool> TryRevoke(Guid id) => throw new NotSupportedException();
        }

        /// <summary>
        /// CanCapture answers the Left flag for any device, so flipping Left switches the quota for
        /// every device at once.
        /// </summary>
        private class Quota : ICaptureFacade
        {
            public bool Left;
            public Task UpdatePools(License license, CancellationToken ct) => throw new NotSupportedException();
            public Task<bool> CanCapture(DeviceId device) => Task.FromResult(Left);
            public Task<PriraTor.WebApps.FileManagement.FileId> Capture(DeviceId device, string name, System.IO.Stream stream, string user, PriraTor.WebApps.Metadata.IMetadataCollection metadata) => throw new NotSupportedException();
        }

        [Fact, HappyPath]
        public async Task CaptureTokensAreIssuedOncePerRegisteredDeviceWithQuota()
        {
            var registry = new Registry();
            registry.Devices.Add(new Device { Guid = Guid.NewGuid(), Serial = "SN-1" });
            var tokens = new CaptureDevicesAuthenticationService(registry);
            var quota = new Quota { Left = true };
            // The handler needs both the token service, which resolves serials through the
            // registry, and the quota check.
            var handler = new IssueCaptureTokenHandler(tokens, quota);

            var token = await handler.Handle(new IssueCaptureToken("SN-1"), CancellationToken.None);
            // Asking twice for the same serial yields the same token, so a device holds one token
            // at a time.
            Assert.Equal(token, await handler.Handle(new IssueCaptureToken("SN-1"), CancellationToken.None));
            // The token is a GUID string, and ForToken maps it back to the device it was issued
            // for; an unknown GUID gives null.
            Assert.Equal("SN-1", (await tokens.ForToken(Guid.Parse(token))).Serial);
            Assert.Null(await tokens.ForToken(Guid.NewGuid()));
            // SN-2 is not in the registry and Register answers null, so the handler returns null
            // instead of a token or an error.
            Assert.Null(await handler.Handle(new IssueCaptureToken("SN-2"), CancellationToken.None));

            quota.Left = false;
            // With no quota left, even the serial that already holds a token is refused with an
            // HttpResponseException.
            var refused = await Assert.ThrowsAsync<HttpResponseException>(() => handler.Handle(new IssueCaptureToken("SN-1"), CancellationToken.None));
            Assert.Equal(HttpStatusCode.PaymentRequired, refused.Response.StatusCode);
        }

        private class NoQueues : IndexingReadContext
        {
            /// <summary>
            /// The options carry no database provider; the instance only fills the container's
            /// IndexingReadContext dependency.
            /// </summary>
            public NoQueues() : base(new DbContextOptionsBuilder().Options)
            {
            }
        }

        // Asked only for the users a permission covers, which these checks do not list.
        private class NoDirectory : IAuthenticationService
        {
            public string ServiceType => throw new NotSupportedException();
            public ClaimsPrincipal MapAuthenticatedUser(System.Security.Principal.IPrincipal user) => throw new NotSupportedException();
            public IEnumerable<GroupSummary> GetGroups() => throw new NotSupportedException();
            public IEnumerable<UserSummary> GetUsers(IUserSearchFilter filter) => throw new NotSupportedException();
            public bool TryValidateUser(string username, string password, out ClaimsPrincipal user) => throw new NotSupportedException();
        }

        private static AllowedUsers entry(string name, PermissionLevel level) => new AllowedUsers { UserName = name, Permission = level };

        [Theory]
        [InlineData("quickLinks")]
        [InlineData("monitoring")]
        public void PagePermissionsFollowTheLevelsTheAdministrationWrites(string kind)
        {
            var settings = new SettingsModel();
            // The administration writes Read (quick links) or View (monitoring) for a grant and None for a refusal.
            var granted = kind == "quickLinks" ? PermissionLevel.Read : PermissionLevel.View;
            // Builds the page subtype for the kind under test. AddRange on its permission lists
            // needs a new PermissionModel to start with non-null lists.
            AppPage page(string id) => kind == "quickLinks" ? (AppPage)new QLAPage { Id = id, Permissions = new PermissionModel() } : new MTFPage { Id = id, Permissions = new PermissionModel() };
            var restricted = page("restricted");
            // The second user is in the "clerks" group (checked at 190), so the None entry here
            // must outweigh the group's grant.
            restricted.Permissions.AllowedUsers.AddRange(new[] { entry("alice", granted), entry("bob", PermissionLevel.None) });
            restricted.Permissions.AllowedGroups.Add(new AllowedGroups { GroupName = "clerks", Permission = granted });
            // The "open" page gets no entries at all; the check at 193 relies on that.
            settings.AppPages.AddRange(new[] { restricted, page("open") });

            var builder = new ContainerBuilder();
            // The real AuthorizationModule is registered, and the three instances below fill the
            // dependencies it resolves, so Resolve succeeds without a site.
            builder.RegisterModule<AuthorizationModule>();
            builder.RegisterInstance(settings);
            builder.RegisterInstance<IndexingReadContext>(new NoQueues());
            builder.RegisterInstance<IAuthenticationService>(new NoDirectory());
            var permissions = builder.Build().Resolve<IPermissionsService>();

            var operation = $"http://webapps.prirator.com/authorization/operations/{kind}/page#view";
            // Quick-link resources come from QuickLinkResource.ForPage, while monitoring resources
            // are the page URI with the page id as fragment; both are checked against the same
            // view operation.
            bool may(ClaimsPrincipal who, string id) => permissions.Authorize(who, kind == "quickLinks" ? QuickLinkResource.ForPage(id) : "http://webapps.prirator.com/resource/monitoring/page#" + id, operation);
            Assert.True(may(user("alice"), "restricted"));
            // This user has no entry of their own and is let in through the group grant alone.
            Assert.True(may(user("carol", "clerks"), "restricted"));
            // A user entry of None refuses access even when a group the user belongs to is
            // granted.
            Assert.False(may(user("bob", "clerks"), "restricted"));
            Assert.False(may(user("dave"), "restricted"));
            // The administrator role is let through although the page lists no entry for it.
            Assert.True(may(user("boss", "http://ewa.prirator.com.au/security/roles/administrator"), "restricted"));
            Assert.True(may(user("dave"), "open"));
            // A page id absent from the settings is refused, even for a user granted on another
            // page.
            Assert.False(may(user("alice"), "unknown"));
        }
    }
}
