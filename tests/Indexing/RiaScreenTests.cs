/*
 * Drives the indexing screens' controller actions in-process against a copy of the harness site's
 * data. made() builds a single shared World under a semaphore: pages, queues and uploaded items
 * created over HTTP through the running site, then a copy of App_Data with the site's Autofac
 * modules built over it, and a background thread that keeps pumping the projection,
 * process-manager and file jobs. request() and screen() give each action a signed-in principal, a
 * fake HttpContext and a request lifetime scope whose URLs are built from Routes. The tests assert
 * on view models, redirects and the read model, polling with until wherever the bus or the jobs
 * finish the work later.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using System.Net.Http;
using Autofac;
using Autofac.Extensions.DependencyInjection;
using Microsoft.EntityFrameworkCore;
using PriraTor.Libraries.Testing.Serilog.XunitSink;
using PriraTor.Libraries.Testing.Shared;
using WelroMex.API.Pages.Indexing.Requests;
using WelroMex.Models.RIA;
using WelroMex.MVC.Models.Indexing;
using WelroMex.MVC.Models.RIA;
using WelroMex.MVC.Pages.Indexing.Models;
using MassTransit;
using MediatR;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using PriraTor.WebApps.Common.Infrastructure.Filesystem;
using PriraTor.WebApps.Indexing;
using PriraTor.WebApps.Indexing.Infrastructure.ProcessManagers;
using PriraTor.WebApps.Indexing.ReadModel;
using WelroMex.Administration;
using WelroMex.Controllers;
using WelroMex.Injection;
using WelroMex.Tests.Harness;
using Xunit;
using Xunit.Abstractions;

namespace WelroMex.Tests.Indexing
{
    /// <summary>
    /// The indexing screens (RIAController) from behind their licence check: pages, queues and items are
    /// made through the harness site's API, then the site's App_Data is copied and a container built the
    /// way the site builds its own (every module of the site, paths under the copy) answers the screens'
    /// actions in this process.
    /// </summary>
    [Collection("site")]
    public class RiaScreenTests : LoggerTest
    {
        private readonly SiteFixture _site;

        public RiaScreenTests(SiteFixture site, ITestOutputHelper output) : base(output)
        {
            _site = site;
        }

        /// <summary>
        /// What the screens work on, made once through the site: a page "Claims" (queues Inbox - North and
        /// Review - North, approve exporting to a folder, route, exception, split) with its items, a page
        /// "Listed" with two items nothing changes, a move target page, and a page whose pre-processing
        /// stage fails.
        /// </summary>
        private class World
        {
            /// <summary>
            /// Container is built over the App_Data copy and serves every test; the JToken fields
            /// hold the site's JSON answers for pages and queues, read by their "id".
            /// </summary>
            public IContainer Container;
            public JToken Claims, Listed, Target, Failing, Inbox, Review, FailingQueue, ListedQueue;
            /// <summary>
            /// The id of the failing page's pre-processor, taken from its failed item and passed to
            /// the retry, skip and cancel actions.
            /// </summary>
            public Guid Processor;
            /// <summary>
            /// Items are keyed by their uploaded file name, so most tests act on an item that no
            /// other test changes.
            /// </summary>
            public readonly System.Collections.Generic.Dictionary<string, JToken> Items = new System.Collections.Generic.Dictionary<string, JToken>();
        }

        /// <summary>
        /// A count of one makes this a lock that can be held across await: the first caller builds
        /// the world, and later callers wait and then get that world.
        /// </summary>
        private static readonly SemaphoreSlim Making = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Static, because xUnit makes a new instance of the class for each test, and the world has
        /// to be shared by all of them.
        /// </summary>
        private static World _world;

        private class CopyPaths : IPathResolverHelper
        {
            private readonly string _root;
            public CopyPaths(string root) => _root = root;
            /// <summary>
            /// "~/App_Data/x.db" loses its leading "~" and "/" and becomes root/App_Data/x.db with
            /// the platform's separator.
            /// </summary>
            public string Resolve(string path) => Path.Combine(_root, path.TrimStart('~', '/').Replace('/', Path.DirectorySeparatorChar));
        }

        /// <summary>
        /// Copies a folder tree recursively. File.Copy does not overwrite, which is fine here
        /// because made() always copies into a newly named folder.
        /// </summary>
        private static void copy(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (var file in Directory.GetFiles(from))
                File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
            foreach (var directory in Directory.GetDirectories(from))
                copy(directory, Path.Combine(to, Path.GetFileName(directory)));
        }

        private static async Task<JToken> createPage(HttpClient admin, string name, string stages = "[]")
        {
            // Each page exports approvals to its own new temporary folder. JsonConvert.ToString
            // quotes and escapes the path so that backslashes survive inside the JSON text.
            var export = Newtonsoft.Json.JsonConvert.ToString(Path.Combine(Path.GetTempPath(), "ria-export-" + Guid.NewGuid().ToString("N")));
            // Inbox, the first queue, is marked as the default, which is why queues[0] stands for
            // a page's default queue elsewhere. The stages argument is inserted raw, so it must
            // already be a JSON array.
            var page = $"{{\"id\":\"r{Guid.NewGuid():N}\",\"name\":\"{name}\",\"queues\":[{{\"type\":\"shared\",\"name\":\"Inbox\",\"default\":true}},{{\"type\":\"shared\",\"name\":\"Review\"}}]," +
                       $"\"preProcessing\":{{\"stages\":{stages}}},\"display\":{{\"general\":{{\"splitEnabled\":true}}}}," +
                       $"\"actions\":{{\"approve\":{{\"enabled\":true,\"buttonName\":\"Approve\",\"configuration\":{{\"type\":\"directory\",\"directory\":{export}}}}}," +
                       "\"exception\":{\"enabled\":true,\"buttonName\":\"Exception\"},\"route\":{\"enabled\":true,\"buttonName\":\"Route\",\"targets\":{\"userSelectablePage\":true}}}}";
            return await IndexingSiteTests.read(await admin.PostAsync("api/administration/indexing/page", IndexingSiteTests.json(page)));
        }

        /// <summary>
        /// Picks, from all queues (up to 1000), the one whose type is the page's first queue type.
        /// Single fails if that type has several queues, so this is used only for pages where no
        /// extra queue is created.
        /// </summary>
        private static async Task<JToken> defaultQueue(HttpClient admin, JToken page) =>
            JObject.Parse(await admin.GetStringAsync("api/indexing/queues?limit=1000"))["queues"].Single(q => (string)q["type"]["id"] == (string)page["queues"][0]["id"]);

        /// <summary>
        /// The pages and items made through the site; then a copy of the site's App_Data and the site's
        /// container over it (every module of the site, its paths under the copy), with the indexing
        /// databases and process managers started as the site's start does, and the site's scheduler
        /// jobs that project events, hand them to the process managers and fill in the items' files run every 200 ms.
        /// </summary>
        private async Task<World> made()
        {
            await Making.WaitAsync();
            try
            {
                // The check sits inside the semaphore so that a caller who was waiting sees the
                // finished world instead of building a second one.
                if (_world != null)
                    return _world;
                var world = new World();
                using (var admin = _site.SignedIn(SiteFixture.Administrator))
                {
                    world.Claims = await createPage(admin, "Claims");
                    world.Listed = await createPage(admin, "Listed");
                    world.Target = await createPage(admin, "Target");
                    // The stage's processor targets a new random id, and the wait below expects
                    // this page's item to end as failedToIndex.
                    world.Failing = await createPage(admin, "Failing", $"[{{\"id\":\"{Guid.NewGuid()}\",\"name\":\"Server\",\"processor\":{{\"type\":\"priraTor\",\"targetId\":\"{Guid.NewGuid()}\",\"completedPath\":\"Completed\"}}}}]");
                    // Claims items are uploaded into these created queues by id, while the other
                    // pages take uploads by page id into their default queue.
                    world.Inbox = await IndexingSiteTests.createQueue(admin, world.Claims["queues"][0], "North");
                    world.Review = await IndexingSiteTests.createQueue(admin, world.Claims["queues"][1], "North");
                    foreach (var name in new[] { "detail.txt", "save.txt", "move.txt", "route.txt", "exception.txt", "submit.txt" })
                        world.Items[name] = await IndexingSiteTests.uploadTo(admin, $"{{\"queueId\":\"{world.Inbox["id"]}\"}}", name, name, "Acme");
                    // pdf(3) makes the source for the split test, which splits at page 2 and
                    // expects one page to stay and two to move.
                    world.Items["split.pdf"] = await IndexingSiteTests.read(await IndexingSiteTests.upload(admin, $"{{\"filename\":\"split.pdf\",\"target\":{{\"queueId\":\"{world.Inbox["id"]}\"}}}}", "split.pdf", IndexingSiteTests.pdf(3), "application/pdf"));
                    foreach (var name in new[] { "one.txt", "two.txt" })
                        await IndexingSiteTests.uploadTo(admin, $"{{\"pageId\":\"{world.Listed["id"]}\"}}", name, name);
                    await IndexingSiteTests.uploadTo(admin, $"{{\"pageId\":\"{world.Target["id"]}\"}}", "target.txt", "target");
                    world.Items["failing.txt"] = await IndexingSiteTests.uploadTo(admin, $"{{\"pageId\":\"{world.Failing["id"]}\"}}", "failing.txt", "failing");
                    world.ListedQueue = await defaultQueue(admin, world.Listed);
                    world.FailingQueue = await defaultQueue(admin, world.Failing);
                    // Seven items are expected in Inbox: the six text uploads plus split.pdf. Each
                    // one also needs its file name filled in, because the read model can list an
                    // item before its file's name.
                    await IndexingSiteTests.until(() => IndexingSiteTests.items(admin, world.Inbox), l => l.Count == 7 && l.All(i => (string)i["file"]["name"] != null));
                    await IndexingSiteTests.until(() => IndexingSiteTests.items(admin, world.ListedQueue), l => l.Count == 2);
                    var failed = await IndexingSiteTests.until(() => IndexingSiteTests.items(admin, world.FailingQueue), l => l.Count == 1 && (string)l[0]["status"] == "failedToIndex");
                    world.Processor = (Guid)failed[0]["preProcessing"]["processors"][0]["id"];
                }

                // The copy is taken only after the waits above, so it already holds every page and
                // item made through the site.
                var folder = Path.Combine(Path.GetTempPath(), "ria-screens-" + Guid.NewGuid().ToString("N"));
                copy(Path.Combine(_site.SiteDirectory, "App_Data"), Path.Combine(folder, "App_Data"));
                ConfigurationLoader.Build();
                var builder = new ContainerBuilder();
                builder.Register(context => ConfigurationLoader.Instance);
                var services = new ServiceCollection();
                services.AddOptions();
                // Only the options services are added, so that IOptions<> resolves from the
                // Autofac container.
                builder.Populate(services);
                builder.RegisterAssemblyModules(typeof(MvcApplication).Assembly);
                // These come after the site's modules, and Autofac's latest registration wins by
                // default, so the path resolver and the settings manager now point into the copy.
                builder.RegisterInstance<IPathResolverHelper>(new CopyPaths(folder));
                builder.Register(context => new SettingsManager(Path.Combine(folder, "App_Data", "settings.xml"), Path.Combine(folder, "backup"), context.Resolve<System.IO.Abstractions.IFileSystem>(), null)).SingleInstance();
                var container = world.Container = builder.Build();
                // Each step is awaited in turn: settings load, then Bootstrap runs, and only then
                // does the bus start.
                await container.Resolve<SettingsManager>().Load();
                await container.Resolve<Bootstrap>().Run(CancellationToken.None);
                container.Resolve<IBusControl>().Start();
                // A background thread, so its endless loop does not keep the test process alive.
                // Each pass runs projections first, then the process managers, then the cached
                // files update.
                new Thread(() =>
                {
                    while (true)
                    {
                        try
                        {
                            container.Resolve<ProjectionStreamer>().Project(CancellationToken.None).GetAwaiter().GetResult();
                            container.Resolve<ProcessManagerStreamer>().Project(CancellationToken.None).GetAwaiter().GetResult();
                            container.Resolve<CachedFilesUpdater>().Run(CancellationToken.None).GetAwaiter().GetResult();
                        }
                        catch (Exception e)
                        {
                            // A failed pass is logged and the loop goes on, so one bad pass
                            // doesn't stop the jobs for the remaining tests.
                            Serilog.Log.Error(e, "Indexing jobs of the screens' tests failed");
                        }
                        // The 200 ms pause sets how soon the tests' until polls can see work done
                        // by the bus and the jobs.
                        Thread.Sleep(200);
                    }
                }) { IsBackground = true }.Start();
                // _world is set only after every step above has succeeded. If a step throws, it
                // stays null and the next caller starts again from the beginning.
                return _world = world;
            }
            finally
            {
                Making.Release();
            }
        }

        /// <summary>
        /// The base classes of HttpRequestBase, HttpResponseBase and HttpContextBase throw
        /// NotImplementedException, so each member the screens touch is overridden in these fakes.
        /// </summary>
        private class FakeRequest : HttpRequestBase
        {
            /// <summary>
            /// A root application path, so URLs built by UrlHelper start at "/", as the redirect
            /// assertions expect.
            /// </summary>
            public override string ApplicationPath => "/";
            public override bool IsAuthenticated => true;
            public override System.Collections.Specialized.NameValueCollection ServerVariables { get; } = new System.Collections.Specialized.NameValueCollection();
        }

        private class FakeResponse : HttpResponseBase
        {
            /// <summary>
            /// Returns the path unchanged, so generated URLs keep exactly the route's path.
            /// </summary>
            public override string ApplyAppPathModifier(string virtualPath) => virtualPath;
        }

        private class Context : HttpContextBase
        {
            public Context(IPrincipal user) => User = user;
            public override IPrincipal User { get; set; }
            public override HttpRequestBase Request { get; } = new FakeRequest();
            public override HttpResponseBase Response { get; } = new FakeResponse();
            public override System.Collections.IDictionary Items { get; } = new System.Collections.Hashtable();
            /// <summary>
            /// Returns null for every type, so nothing can obtain a service from the context.
            /// </summary>
            public override object GetService(Type serviceType) => null;
        }

        /// <summary>The site's routes: the RIA screens' attribute routes (MapMvcAttributeRoutes finds controllers through the ASP.NET build manager) and RouteConfig's.</summary>
        private static readonly Lazy<RouteCollection> Routes = new Lazy<RouteCollection>(() =>
        {
            var routes = new RouteCollection();
            // The internal AttributeRoutingMapper is called by reflection with RIAController as
            // its only controller. Single picks the two-argument overload whose second parameter
            // is the controller types rather than a constraint resolver.
            typeof(Controller).Assembly.GetType("System.Web.Mvc.Routing.AttributeRoutingMapper")
                .GetMethods(BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public)
                .Single(m => m.Name == "MapAttributeRoutes" && m.GetParameters().Length == 2 && m.GetParameters()[1].ParameterType != typeof(System.Web.Mvc.Routing.IInlineConstraintResolver))
                .Invoke(null, new object[] { routes, new[] { typeof(RIAController) } });
            // RouteConfig's routes are added after the attribute routes, so the attribute routes
            // are tried first when URLs are generated.
            RouteConfig.RegisterRoutes(routes);
            return routes;
        });

        /// <summary>A request of the user: signed in with the site's local users, its request scope's services.</summary>
        private static (ILifetimeScope, UrlHelper) request(World world, string name)
        {
            // Signs in with the harness's local users: the administrator has its own password, and
            // every other user's password is derived from the user's name. A refused sign-in fails
            // the test here.
            Assert.True(world.Container.Resolve<WelroMex.Authentication.Providers.LocalUserAuthenticationService>()
                .TryValidateUser(name, name == SiteFixture.Administrator ? "admin-pass" : name + "-pass", out var principal));
            // Also set on the thread, for code that reads the user from Thread.CurrentPrincipal
            // rather than from the context.
            Thread.CurrentPrincipal = principal;
            var context = new Context(principal);
            // RIA/Index route data gives UrlHelper the ambient controller and action that it fills
            // in for route values left out.
            var request = new RequestContext(context, new RouteData { Values = { ["controller"] = "RIA", ["action"] = "Index" } });
            var url = new UrlHelper(request, Routes.Value);
            // Tagged as the MVC request scope, so per-request registrations in the site's modules
            // resolve from it. The principal, context, request context and UrlHelper are added so
            // that services in the scope see this request.
            return (world.Container.BeginLifetimeScope(Autofac.Integration.Mvc.MatchingScopeLifetimeTags.RequestLifetimeScopeTag, b =>
            {
                b.RegisterInstance<IPrincipal>(principal);
                b.RegisterInstance<HttpContextBase>(context);
                b.RegisterInstance(request);
                b.RegisterInstance(url);
            }), url);
        }

        private static RIAController screen(World world, string name = SiteFixture.Administrator)
        {
            var (scope, url) = request(world, name);
            // The controller is built by hand from the request scope. Url and ControllerContext
            // are set so that its redirects and route URLs are built against Routes.
            var controller = new RIAController(scope.Resolve<IMediator>(), scope.Resolve<IPreProcessingRepository>()) { Url = url };
            controller.ControllerContext = new ControllerContext(url.RequestContext, controller);
            return controller;
        }

        /// <summary>
        /// Fails the test unless the action returned a view, then casts the view's model; a model
        /// of another type throws InvalidCastException.
        /// </summary>
        private static T model<T>(ActionResult result) => (T)Assert.IsType<ViewResult>(result).Model;

        private static string id(JToken token) => (string)token["id"];

        private static async Task<ItemDto> read(World world, JToken item)
        {
            using (var scope = world.Container.BeginLifetimeScope())
                return await scope.Resolve<IndexingReadContext>().Items.Include(i => i.Queue).Include(i => i.File).AsNoTracking().SingleAsync(i => i.Id == (Guid)item["id"]);
        }

        private static async Task<string[]> history(World world, JToken item) =>
            (await request(world, SiteFixture.Administrator).Item1.Resolve<IMediator>().Send(new GetItemHistoryRequest((Guid)item["id"]))).Events.Select(e => e.Type).ToArray();

        private static FormCollection form(params (string, string)[] values)
        {
            // The viewer field is always posted; a value passed under the same key replaces it.
            var form = new FormCollection { ["data.viewer"] = "{\"include\":[]}" };
            foreach (var (key, value) in values)
                form[key] = value;
            return form;
        }

        [Fact, HappyPath]
        public async Task ThePageOpensOnTheListOfItsQueue()
        {
            var world = await made();
            // Index renders nothing of its own; it redirects to List for the same page.
            var index = Assert.IsType<RedirectToRouteResult>(screen(world).Index(id(world.Listed)));
            Assert.Equal(new object[] { "List", id(world.Listed) }, new[] { index.RouteValues["action"], index.RouteValues["pageId"] });

            // Opened as a non-administrator user: without a queue id the list lands on the page's
            // default queue, and with one it uses that queue.
            var list = model<ListModel>(await screen(world, "alice").List(id(world.Listed), CancellationToken.None));
            Assert.Equal("Listed", list.PageName);
            Assert.Equal((Guid)world.ListedQueue["id"], list.QueueId);
            Assert.Equal((Guid)world.Inbox["id"], model<ListModel>(await screen(world).List(id(world.Claims), CancellationToken.None, id(world.Inbox))).QueueId);
        }

        [Fact, HappyPath]
        public async Task TheOverviewCountsTheItemsOfEachQueue()
        {
            var world = await made();
            var overview = model<IndexingOverviewModel>(await screen(world).Overview(id(world.Listed), CancellationToken.None));
            Assert.Equal("Listed", overview.Page.Name);
            // Listed has only its default queue and two items that nothing else touches, so the
            // count stays 2 whatever the other tests do.
            Assert.Equal("Inbox:2", overview.Queues.Select(q => $"{q.Name}:{q.Stats.Items}").Single());
            Assert.IsType<HttpNotFoundResult>(await screen(world).Overview("unknown", CancellationToken.None));
        }

        [Fact, HappyPath]
        public async Task TheSearchScreensCarryTheirPageAndTerm()
        {
            var world = await made();
            var search = model<SearchModel>(await screen(world).Search(id(world.Claims), id(world.Inbox)));
            Assert.Equal((id(world.Claims), id(world.Inbox)), (search.PageId, search.QueueId));
            Assert.Equal("detail", model<SearchAllModel>(await screen(world).SearchAll("detail")).Term);
        }

        [Fact, HappyPath]
        public async Task AnItemsDetailShowsItsFileActionsAndHistory()
        {
            var world = await made();
            var item = world.Items["detail.txt"];
            var detail = model<DetailModel>(await screen(world).Detail(id(item), id(world.Inbox), id(world.Claims), CancellationToken.None));
            Assert.Equal("Claims", detail.Page.Name);
            Assert.Equal("detail.txt", detail.Item.Files.Single().Name);
            Assert.Equal("ItemCreated", detail.Item.History.First().Type);
            // Only the first three actions are compared, in order; "submit" is the id under which
            // the page's approve action is offered.
            Assert.Equal(new[] { "submit", "route", "exception" }, detail.Actions.Select(a => a.Id).Take(3));

            // The download gives the item's file; an unknown item is not found.
            var download = Assert.IsType<FileStreamResult>(await screen(world).DownloadFile((Guid)item["id"], CancellationToken.None));
            Assert.Equal("detail.txt", download.FileDownloadName);
            // Each uploaded text file holds its own name as content, so the stream reads back
            // "detail.txt".
            Assert.Equal("detail.txt", new StreamReader(download.FileStream).ReadToEnd());
            // A missing item fails differently depending on the action: the download raises
            // HttpException 404, while Detail throws InvalidOperationException.
            Assert.Equal(404, (await Assert.ThrowsAsync<HttpException>(() => screen(world).DownloadFile(Guid.NewGuid(), CancellationToken.None))).GetHttpCode());
            await Assert.ThrowsAsync<InvalidOperationException>(() => screen(world).Detail(Guid.NewGuid().ToString(), id(world.Inbox), id(world.Claims), CancellationToken.None));
        }

        [Fact, HappyPath]
        public async Task SavingAnItemKeepsTheFormsValuesAndReturnsToTheList()
        {
            var world = await made();
            var item = world.Items["save.txt"];
            // The routeComments form field is stored on the item's file as the metadata value
            // route.comments, and the screen goes back to the item's queue list.
            var saved = Assert.IsType<RedirectResult>(await screen(world).SaveItem((Guid)item["id"], form(("routeComments", "call the client")), CancellationToken.None));
            Assert.Equal($"/indexing/pages/{id(world.Claims)}/queues/{id(world.Inbox)}/list", saved.Url);
            // The value is checked on the stored file itself, which is found through the file id
            // in the read model.
            var file = world.Container.Resolve<PriraTor.WebApps.FileManagement.IFileStorageRepository>().Get((await read(world, item)).File.Id);
            Assert.Equal("call the client", ((PriraTor.WebApps.Metadata.Values.SingleMetadataItem)file.Metadata.Single(m => m.Id == "route.comments")).Value);
        }

        [Fact, HappyPath]
        public async Task ProcessingAnItemRunsTheActionOfItsButton()
        {
            var world = await made();
            var list = $"/indexing/pages/{id(world.Claims)}/queues/{id(world.Inbox)}/list";
            var route = world.Items["route.txt"];
            // The arguments are the form, page, queue, item, the button's action id and the queue
            // to go back to; routeTargetQueue names Review as the destination.
            var routed = Assert.IsType<RedirectResult>(await screen(world).Process(form(("routeTargetQueue", id(world.Review))), id(world.Claims), id(world.Inbox), id(route), "route", id(world.Inbox), CancellationToken.None));
            Assert.Equal(list, routed.Url);
            // The new queue appears only once the jobs have projected the move, hence the poll
            // until the queue is no longer Inbox.
            Assert.Equal((Guid)world.Review["id"], (await IndexingSiteTests.until(() => read(world, route), i => i.Queue.Id != (Guid)world.Inbox["id"])).Queue.Id);
            Assert.Contains("ItemRouted", await history(world, route));

            var exception = world.Items["exception.txt"];
            Assert.Equal(list, Assert.IsType<RedirectResult>(await screen(world).Process(form(("rejectComments", "unreadable")), id(world.Claims), id(world.Inbox), id(exception), "exception", id(world.Inbox), CancellationToken.None)).Url);
            // The exception action, given a reject comment, finishes the item; its last history
            // event becomes ItemCompleted once the bus and jobs have run.
            Assert.Equal("ItemCompleted", (await IndexingSiteTests.until(() => history(world, exception), h => h.Last() == "ItemCompleted")).Last());

            // Approving exports the item, which counts against the licence's indexing quota: without a licence there is none.
            Assert.Equal(402, (await Assert.ThrowsAsync<HttpException>(() => screen(world).Process(form(), id(world.Claims), id(world.Inbox), id(world.Items["submit.txt"]), "submit", id(world.Inbox), CancellationToken.None))).GetHttpCode());
        }

        [Fact, HappyPath]
        public async Task AnItemIsMovedToAnotherPage()
        {
            var world = await made();
            var item = world.Items["move.txt"];
            // moveTo.target is the target page's id. The item lands in that page's default queue,
            // and the redirect opens the item there, remembering the queue it came from.
            var moved = Assert.IsType<RedirectResult>(await screen(world).MoveItem(id(item), form(("moveTo.target", id(world.Target))), id(world.Inbox), CancellationToken.None));
            var queue = (await read(world, item)).Queue;
            Assert.Equal((Guid)world.Target["queues"][0]["id"], queue.TypeId);
            Assert.Equal($"/indexing/pages/{id(world.Target)}/queues/{queue.Id}/items/{id(item)}?sourceQueueId={id(world.Inbox)}", moved.Url);

            // An unknown target page throws instead of redirecting.
            await Assert.ThrowsAsync<InvalidOperationException>(() => screen(world).MoveItem(id(item), form(("moveTo.target", "unknown")), null, CancellationToken.None));
        }

        [Fact, HappyPath]
        public async Task APdfIsSplitIntoANewItemFromThePageChosen()
        {
            var world = await made();
            var item = world.Items["split.pdf"];
            // With newDocumentName "rest" the new item's file is rest.pdf, which is how it is
            // found below; copyMetadata false copies no metadata across.
            FormCollection split(string page) => new FormCollection { ["data.viewer"] = "{\"include\":[]}", ["splitPageNumber"] = page, ["copyMetadata"] = "false", ["newDocumentName"] = "rest" };
            var result = Assert.IsType<RedirectResult>(await screen(world).SplitDocument((Guid)item["id"], split("2"), CancellationToken.None));
            Assert.Equal($"/indexing/pages/{id(world.Claims)}/queues/{id(world.Inbox)}/items/{id(item)}", result.Url);
            // The history is written when the bus delivers the split.
            await IndexingSiteTests.until(() => history(world, item), h => h.Contains("ItemSplit"));
            using (var scope = world.Container.BeginLifetimeScope())
            {
                // The new item is looked up by its file name, and the poll waits until the jobs
                // have projected it.
                var rest = await IndexingSiteTests.until(() => scope.Resolve<IndexingReadContext>().Items.Include(i => i.File).Where(i => i.File.Name == "rest.pdf").ToListAsync(), l => l.Count == 1);
                var files = world.Container.Resolve<PriraTor.WebApps.FileManagement.IFileStorageRepository>();
                int pages(Guid file) { using (var data = files.Get(file).Subject.Open()) return PdfSharp.Pdf.IO.PdfReader.Open(data, PdfSharp.Pdf.IO.PdfDocumentOpenMode.Import).PageCount; }
                // Splitting the three pages at page 2 leaves page 1 in the source and moves pages
                // 2 and 3, giving (1, 2).
                Assert.Equal((1, 2), (pages((await read(world, item)).File.Id), pages(rest.Single().File.Id)));
            }

            // Only PDF files split, and the first page can't be a split point: the source would keep no page.
            await Assert.ThrowsAsync<Exception>(() => screen(world).SplitDocument((Guid)world.Items["detail.txt"]["id"], split("2"), CancellationToken.None));
            await Assert.ThrowsAsync<InvalidOperationException>(() => screen(world).SplitDocument((Guid)item["id"], split("1"), CancellationToken.None));
        }

        [Fact, HappyPath]
        public async Task AFailedPreProcessorIsRetriedAndSkipped()
        {
            var world = await made();
            var (page, queue) = (id(world.Failing), id(world.FailingQueue));
            // The read model may list the item before its file's name.
            var summary = await IndexingSiteTests.until(async () => model<PreProcessingSummary>(await screen(world).PreProcessing(page, queue)), s => s.Items.Single().Name == "failing.txt");
            var failed = summary.Items.Single();
            // CanManage is true because screen() acts as the administrator unless a name is given.
            Assert.Equal(("failing.txt", world.Processor, true), (failed.Name, failed.Id, summary.CanManage));
            // The item is held in pre-processing, so the processing list of the same queue shows
            // nothing.
            Assert.Empty(model<ProcessingSummary>(await screen(world).Processing(page, queue)).Items);
            // Each run of a stage is a job; the failed job's log is downloaded as job-<id>.log and
            // is not empty.
            var job = failed.Stages.Single().Jobs.Single().Id.ToString();
            var log = Assert.IsType<FileStreamResult>(await screen(world).PreProcessingJobDetails(job));
            Assert.Equal($"job-{job}.log", log.FileDownloadName);
            Assert.NotEmpty(new StreamReader(log.FileStream).ReadToEnd());

            // Every management action on a processor redirects back to the pre-processing screen
            // of the same page and queue.
            void back(ActionResult result)
            {
                var values = Assert.IsType<RedirectToRouteResult>(result).RouteValues;
                Assert.Equal(new object[] { "PreProcessing", page, queue }, new[] { values["action"], values["pageId"], values["queueId"] });
            }

            // Retried, the stage runs a second job, which fails again; skipped, the item waits in its queue.
            back(await screen(world).RetryProcessor(world.Processor, CancellationToken.None));
            // The retry adds a second job to the same stage, so the poll waits for two jobs and
            // for the stage to be Failed again.
            await IndexingSiteTests.until(async () => model<PreProcessingSummary>(await screen(world).PreProcessing(page, queue)).Items.Single().Stages.Single(),
                stage => stage.Jobs.Count() == 2 && stage.Status == PriraTor.WebApps.Indexing.ReadModel.PreProcessing.StageStatus.Failed);
            back(await screen(world).SkipPreProcessor(world.Processor, CancellationToken.None));
            // Skipping lets the item past its pre-processing: it becomes Active in the read model.
            await IndexingSiteTests.until(() => read(world, world.Items["failing.txt"]), i => i.Status == ItemStatus.Active);
            // Nothing of its pre-processing runs now that could be cancelled.
            await Assert.ThrowsAsync<InvalidOperationException>(() => screen(world).CancelProcessor(world.Processor, CancellationToken.None));
        }
    }
}
