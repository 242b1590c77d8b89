// Stand-in for the maker's PriraTor server, the outside capture server that the site sends files to (by
// route) and fetches processed files from (by folder), which cannot be had. Its routes, each delivering into
// a folder, are kept in routes.json of its data folder (AddRoute adds one); files sent to a route arrive as
// a batch that lands in the route's folder when committed, where they can be fetched by folder and name.
// Start it on 127.0.0.1 with a chosen port:
//   using (var server = new PriraTorServerStandIn(5102, dataDirectory)) { server.AddRoute("Invoices", "Completed"); server.Start(); ... }
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using Newtonsoft.Json;
using Stubs.Http;

namespace Stubs.PriraTorServer
{
    public sealed class PriraTorServerStandIn : JsonHttpServer
    {
        private readonly object _sync = new object();
        private readonly string _dataDirectory;
        private readonly string _key;
        private readonly List<Route> _routes;
        private readonly Dictionary<Guid, Guid> _batches = new Dictionary<Guid, Guid>();

        /// <param name="key">The key callers must send (X-Api-Key); null lets any caller in.</param>
        public PriraTorServerStandIn(int port, string dataDirectory, string key = null) : base(port)
        {
            _dataDirectory = Path.GetFullPath(dataDirectory);
            _key = key;
            Directory.CreateDirectory(_dataDirectory);
            _routes = File.Exists(routesPath)
                ? JsonConvert.DeserializeObject<List<Route>>(File.ReadAllText(routesPath), SerializerSettings)
                : new List<Route>();
        }

        private string routesPath => Path.Combine(_dataDirectory, "routes.json");

        /// <summary>
        /// Adds a route delivering into the folder (below the data folder), or returns the id of the
        /// route of that name.
        /// </summary>
        public Guid AddRoute(string name, string folder)
        {
            lock (_sync)
            {
                var route = _routes.FirstOrDefault(r => r.Name == name);
                if (route == null)
                {
                    route = new Route { Id = Guid.NewGuid(), Name = name, Folder = folder };
                    _routes.Add(route);
                    File.WriteAllText(routesPath, JsonConvert.SerializeObject(_routes, SerializerSettings));
                }

                return route.Id;
            }
        }

        protected override void Handle(HttpListenerContext context, string[] path)
        {
            var request = context.Request;
            var response = context.Response;
            if (_key != null && request.Headers["X-Api-Key"] != _key)
            {
                throw new HttpStatusException(HttpStatusCode.Unauthorized, "Key is missing or wrong");
            }

            var query = ParseQuery(request.Url.Query);
            var route = string.Join("/", path.Take(2)) + (path.Length > 3 ? "/*/" + path[3] : string.Empty);
            lock (_sync)
            {
                if (path.Length == 2 && route == "api/routes" && request.HttpMethod == "GET")
                {
                    Json(response, _routes.Select(r => new { id = r.Id, name = r.Name }));
                    return;
                }

                if (route == "api/routes/*/batches" && request.HttpMethod == "POST")
                {
                    var target = _routes.FirstOrDefault(r => r.Id.ToString("D") == path[2]) ?? throw new HttpStatusException(HttpStatusCode.NotFound, "No route " + path[2]);
                    var batch = Guid.NewGuid();
                    _batches[batch] = target.Id;
                    Directory.CreateDirectory(batchDirectory(batch));
                    Json(response, new { id = batch });
                    return;
                }

                if (path.Length == 4 && path[0] == "api" && path[1] == "batches" && Guid.TryParse(path[2], out var id) && _batches.TryGetValue(id, out var routeId))
                {
                    if (path[3] == "files" && request.HttpMethod == "PUT" && query.TryGetValue("name", out var name))
                    {
                        using (var file = File.Create(Path.Combine(batchDirectory(id), Path.GetFileName(name))))
                        {
                            request.InputStream.CopyTo(file);
                        }

                        Status(response, HttpStatusCode.NoContent);
                        return;
                    }

                    if (path[3] == "commit" && request.HttpMethod == "POST")
                    {
                        var folder = inside(_routes.First(r => r.Id == routeId).Folder);
                        Directory.CreateDirectory(folder);
                        foreach (var file in Directory.GetFiles(batchDirectory(id)))
                        {
                            var target = Path.Combine(folder, Path.GetFileName(file));
                            File.Delete(target);
                            File.Move(file, target);
                        }

                        Directory.Delete(batchDirectory(id), true);
                        _batches.Remove(id);
                        Status(response, HttpStatusCode.NoContent);
                        return;
                    }
                }

                if (path.Length == 2 && route == "api/files" && request.HttpMethod == "GET"
                    && query.TryGetValue("path", out var folderName) && query.TryGetValue("name", out var fileName))
                {
                    var file = Path.Combine(inside(folderName), Path.GetFileName(fileName));
                    if (!File.Exists(file))
                    {
                        throw new HttpStatusException(HttpStatusCode.NotFound, $"No {fileName} in {folderName}");
                    }

                    response.ContentType = "application/octet-stream";
                    using (var content = File.OpenRead(file))
                    {
                        response.ContentLength64 = content.Length;
                        content.CopyTo(response.OutputStream);
                    }

                    return;
                }
            }

            throw new HttpStatusException(HttpStatusCode.NotFound, "No such resource: " + request.Url.AbsolutePath);
        }

        private string batchDirectory(Guid batch) => Path.Combine(_dataDirectory, "batches", batch.ToString("N"));

        /// <summary>
        /// A folder below the data folder; a path leading out of it is refused.
        /// </summary>
        private string inside(string folder)
        {
            var full = Path.GetFullPath(Path.Combine(_dataDirectory, "folders", folder ?? string.Empty));
            if (!full.StartsWith(Path.Combine(_dataDirectory, "folders"), StringComparison.Ordinal))
            {
                throw new HttpStatusException(HttpStatusCode.BadRequest, "Folder is outside the server's folders");
            }

            return full;
        }

        private class Route
        {
            public Guid Id { get; set; }

            public string Name { get; set; }

            public string Folder { get; set; }
        }
    }
}
