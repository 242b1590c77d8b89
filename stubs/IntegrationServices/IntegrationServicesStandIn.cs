// Stand-in for the maker's integration service (EIS), the outside server that the site's
// PriraTor.IntegrationServices.Client talks to, which cannot be had. It offers two connector types over one
// record store that it keeps in its data folder (store.json and the files): "records", whose users sign in
// with the Username and Password connection settings (checked against Users when any are given), and
// "records-oauth", whose users sign in interactively through the stand-in's own OAuth 2 endpoints
// (oauth/authorize consents at once). Uploads (Initialised, Processing once begun, then Completed or Failed)
// become documents in a folder of the instance's library; browse, search and lookup work on what was
// uploaded. Start it on 127.0.0.1 with a chosen port:
//   using (var eis = new IntegrationServicesStandIn(5101, dataDirectory, apiKey)) { eis.Start(); ... }
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Stubs.Http;

namespace Stubs.IntegrationServices
{
    public sealed class IntegrationServicesStandIn : JsonHttpServer
    {
        public const string RecordsType = "records";
        public const string OAuthRecordsType = "records-oauth";

        private static readonly string[] Functions = { "browse", "search", "lookup", "upload", "download" };

        private readonly object _sync = new object();
        private readonly string _dataDirectory;
        private readonly string _apiKey;
        private readonly DateTime _startedAt = DateTime.UtcNow;
        private readonly Store _store;
        private readonly ConcurrentDictionary<string, OAuthClient> _oauthClients = new ConcurrentDictionary<string, OAuthClient>();
        private readonly ConcurrentDictionary<string, OAuthClient> _codes = new ConcurrentDictionary<string, OAuthClient>();
        private readonly ConcurrentDictionary<string, string> _tokens = new ConcurrentDictionary<string, string>();
        private long _requests;

        /// <param name="apiKey">The key the site must send (X-Api-Key); null lets any caller in.</param>
        public IntegrationServicesStandIn(int port, string dataDirectory, string apiKey = null) : base(port)
        {
            _dataDirectory = dataDirectory;
            _apiKey = apiKey;
            Directory.CreateDirectory(dataDirectory);
            _store = File.Exists(storePath)
                ? JsonConvert.DeserializeObject<Store>(File.ReadAllText(storePath), SerializerSettings)
                : new Store();
        }

        /// <summary>
        /// User names and passwords the "records" connector accepts; when empty, any are accepted.
        /// </summary>
        public ConcurrentDictionary<string, string> Users { get; } = new ConcurrentDictionary<string, string>();

        private string storePath => Path.Combine(_dataDirectory, "store.json");

        protected override void Handle(HttpListenerContext context, string[] path)
        {
            System.Threading.Interlocked.Increment(ref _requests);
            var request = context.Request;
            var response = context.Response;
            var method = request.HttpMethod;

            if (path.Length == 2 && path[0] == "oauth")
            {
                if (path[1] == "authorize" && method == "GET")
                {
                    authorize(response, ParseQuery(request.Url.Query));
                    return;
                }

                if (path[1] == "token" && method == "POST")
                {
                    token(response, ReadForm(request));
                    return;
                }
            }

            if (_apiKey != null && request.Headers["X-Api-Key"] != _apiKey)
            {
                throw new HttpStatusException(HttpStatusCode.Unauthorized, "API key is missing or wrong");
            }

            if (path.Length >= 2 && path[0] == "api")
            {
                switch (path[1])
                {
                    case "info" when path.Length == 2 && method == "GET":
                        Json(response, new
                        {
                            serverVersion = "1.0.0",
                            minimumApiVersion = "1.0",
                            latestApiVersion = "1.0",
                            startedAt = _startedAt,
                            totalRequests = System.Threading.Interlocked.Read(ref _requests)
                        });
                        return;
                    case "integrations" when path.Length == 2 && method == "GET":
                        Json(response, new[] { RecordsType, OAuthRecordsType }.Select(type => new
                        {
                            id = type,
                            displayName = type == RecordsType ? "Record store" : "Record store (OAuth sign-in)",
                            supportsBrowse = true,
                            supportsLookup = true,
                            supportsSearch = true,
                            supportsUpload = true
                        }));
                        return;
                    case "integrations" when path.Length >= 4:
                        connector(context, path[2], path.Skip(3).ToArray());
                        return;
                    case "uploads":
                        uploads(context, path.Skip(2).ToArray());
                        return;
                }
            }

            throw new HttpStatusException(HttpStatusCode.NotFound, "No such resource: " + request.Url.AbsolutePath);
        }

        private void connector(HttpListenerContext context, string type, string[] path)
        {
            var response = context.Response;
            if (type != RecordsType && type != OAuthRecordsType)
            {
                throw new HttpStatusException(HttpStatusCode.NotFound, "No connector type " + type);
            }

            var route = string.Join("/", path);
            if (context.Request.HttpMethod == "GET")
            {
                if (route == "connection/settings")
                {
                    Json(response, connectionTemplate(type));
                }
                else if (path.Length == 2 && Functions.Contains(path[0]) && path[1] == "actions")
                {
                    Json(response, actions(path[0]));
                }
                else if (path.Length == 2 && Functions.Contains(path[0]) && path[1] == "settings")
                {
                    Json(response, settingsTemplate(path[0]));
                }
                else
                {
                    throw new HttpStatusException(HttpStatusCode.NotFound, "No such resource: " + route);
                }

                return;
            }

            var call = ReadJson<ConnectorCall>(context.Request) ?? new ConnectorCall();
            switch (route)
            {
                case "auth/check":
                    var refusal = authorise(type, call);
                    Json(response, new { statusCode = refusal == null ? "Success" : "NotAuthorised", errors = refusal == null ? new string[0] : new[] { refusal } });
                    return;
                case "auth/interactive":
                    Json(response, interactiveParameters(type, call));
                    return;
            }

            // Every other call works on the user's records, so the user must be signed in.
            var refused = authorise(type, call);
            if (refused != null)
            {
                Json(response, new { statusCode = "Unauthorised", errors = new[] { refused } });
                return;
            }

            lock (_sync)
            {
                var library = libraryRoot(setting(call.ConnectionSettings, "Library") ?? "Main");
                switch (route)
                {
                    case "browse/node":
                        var node = call.NodeId == null ? library : find(library, call.NodeId);
                        Json(response, node == null ? (object)notFound(call.NodeId) : new { statusCode = "Success", node = browseNode(node) });
                        return;
                    case "browse/children":
                        var parent = call.NodeId == null ? library : find(library, call.NodeId);
                        if (parent == null)
                        {
                            Json(response, notFound(call.NodeId));
                            return;
                        }

                        var children = _store.Records.Where(r => r.ParentId == parent.Id).OrderBy(r => !r.IsContainer).ThenBy(r => r.Name).ToList();
                        Json(response, new { statusCode = "Success", displayProperties = displayProperties(children), children = children.Select(browseNode) });
                        return;
                    case "search/types":
                        var documents = descendants(library).Where(r => !r.IsContainer).ToList();
                        Json(response, new
                        {
                            statusCode = "Success",
                            searchTypes = new[]
                            {
                                new { id = "document", displayName = "Document", properties = new[] { nameProperty() }.Concat(displayProperties(documents)) },
                                new { id = "folder", displayName = "Folder", properties = new[] { nameProperty() }.AsEnumerable() }
                            }
                        });
                        return;
                    case "search":
                        search(response, library, call);
                        return;
                    case "lookup":
                        lookup(response, library, call);
                        return;
                    case "upload/properties":
                        Json(response, new
                        {
                            statusCode = "Success",
                            allowUserToAddFields = true,
                            fieldTypes = new[] { "string", "number", "date" },
                            uploadSettings = settingsTemplate("upload"),
                            builtinFields = new[]
                            {
                                new UploadField { Id = "Title", FieldName = "Title", Type = "string", Mandatory = true, DefaultToStaticValue = false },
                                new UploadField { Id = "Reference", FieldName = "Reference", Type = "string", Mandatory = false, DefaultToStaticValue = false }
                            }
                        });
                        return;
                }
            }

            throw new HttpStatusException(HttpStatusCode.NotFound, "No such resource: " + route);
        }

        private static object notFound(string nodeId) => new { statusCode = "NotFound", errors = new[] { $"No node {nodeId}" } };

        private static IEnumerable<Setting> connectionTemplate(string type)
        {
            yield return new Setting { Id = "Library", DisplayName = "Library", Description = "The top folder the instance works in", DefaultValue = "Main", SettingEditor = "Text" };
            if (type == RecordsType)
            {
                yield return new Setting { Id = "Username", DisplayName = "User name", SettingEditor = "Text" };
                yield return new Setting { Id = "Password", DisplayName = "Password", SettingEditor = "Password" };
                yield break;
            }

            yield return new Setting { Id = "ClientId", DisplayName = "OAuth client id", SettingEditor = "Text" };
            yield return new Setting { Id = "ClientSecret", DisplayName = "OAuth client secret", SettingEditor = "Password" };
            yield return new Setting { Id = "RedirectUri", DisplayName = "Redirect address (the site's api/integrations/oAuthCallback)", SettingEditor = "Text" };
            yield return new Setting { Id = "Scope", DisplayName = "Scope", DefaultValue = "records", SettingEditor = "Text" };
        }

        private static IEnumerable<object> actions(string function)
        {
            switch (function)
            {
                case "browse":
                    return new[] { new { id = "folders", name = "Folders and documents", description = "Browse the library's folders" } };
                case "search":
                    return new[] { new { id = "records", name = "Records", description = "Search documents and folders by their properties" } };
                case "lookup":
                    return new[] { new { id = "values", name = "Property values", description = "The values a property has in the library" } };
                case "upload":
                    return new[] { new { id = "document", name = "Document", description = "Store the files as a document in a folder" } };
                default:
                    return new[] { new { id = "document", name = "Document", description = "The files of a document" } };
            }
        }

        private static IEnumerable<Setting> settingsTemplate(string function)
        {
            switch (function)
            {
                case "lookup":
                    return new[] { new Setting { Id = "Property", DisplayName = "Property", Description = "The property whose values are offered", SettingEditor = "Text" } };
                case "upload":
                    return new[] { new Setting { Id = "Folder", DisplayName = "Folder", Description = "Folder path of the document, e.g. Inbox/2024", DefaultValue = "Inbox", SettingEditor = "Text" } };
                default:
                    return new Setting[0];
            }
        }

        /// <summary>
        /// Null when the user may go on, else why not.
        /// </summary>
        private string authorise(string type, ConnectorCall call)
        {
            if (type == OAuthRecordsType)
            {
                var token = call.ClientAuthorisation?.AccessToken;
                return token != null && _tokens.ContainsKey(token) ? null : "Sign in to the record store first";
            }

            if (Users.IsEmpty)
            {
                return null;
            }

            var user = setting(call.ConnectionSettings, "Username");
            var password = setting(call.ConnectionSettings, "Password");
            // Passwords stored with the instance arrive Base64-encoded, a user's own as typed.
            return user != null && Users.TryGetValue(user, out var expected) && (expected == password || expected == decode(password))
                ? null
                : "User name or password is wrong";
        }

        private object interactiveParameters(string type, ConnectorCall call)
        {
            if (type != OAuthRecordsType)
            {
                return new { type = "None" };
            }

            var client = new OAuthClient
            {
                ClientId = setting(call.ConnectionSettings, "ClientId"),
                ClientSecret = decode(setting(call.ConnectionSettings, "ClientSecret")) ?? setting(call.ConnectionSettings, "ClientSecret"),
                RedirectUri = setting(call.ConnectionSettings, "RedirectUri"),
                Scope = setting(call.ConnectionSettings, "Scope") ?? "records"
            };
            if (string.IsNullOrEmpty(client.ClientId) || string.IsNullOrEmpty(client.RedirectUri))
            {
                throw new HttpStatusException(HttpStatusCode.BadRequest, "ClientId and RedirectUri must be set");
            }

            _oauthClients[client.ClientId] = client;
            return new
            {
                type = "OAuth",
                oAuth = new
                {
                    clientId = client.ClientId,
                    clientSecret = client.ClientSecret,
                    redirectUri = client.RedirectUri,
                    scope = client.Scope,
                    grantType = "AuthorizationCode",
                    authorizationEndpointUri = new Uri(BaseUrl, "oauth/authorize").AbsoluteUri,
                    tokenEndpointUri = new Uri(BaseUrl, "oauth/token").AbsoluteUri
                }
            };
        }

        /// <summary>
        /// The user consents at once: the browser goes straight back to the client with a code.
        /// </summary>
        private void authorize(HttpListenerResponse response, IDictionary<string, string> query)
        {
            query.TryGetValue("client_id", out var clientId);
            query.TryGetValue("redirect_uri", out var redirectUri);
            query.TryGetValue("state", out var state);
            if (clientId == null || !_oauthClients.TryGetValue(clientId, out var client) || client.RedirectUri != redirectUri)
            {
                throw new HttpStatusException(HttpStatusCode.BadRequest, "Unknown client or redirect address");
            }

            // A response_type other than code gets a 400 page here. The OAuth 2 standard instead
            // sends error=unsupported_response_type back to the client's known redirect address.
            if (!query.TryGetValue("response_type", out var responseType) || responseType != "code")
            {
                throw new HttpStatusException(HttpStatusCode.BadRequest, "Only response_type=code is offered");
            }

            var code = Guid.NewGuid().ToString("N");
            _codes[code] = client;
            response.StatusCode = (int)HttpStatusCode.Redirect;
            response.RedirectLocation = redirectUri + (redirectUri.Contains("?") ? "&" : "?") + "code=" + code
                                        + (state == null ? string.Empty : "&state=" + Uri.EscapeDataString(state));
        }

        private void token(HttpListenerResponse response, IDictionary<string, string> form)
        {
            form.TryGetValue("code", out var code);
            form.TryGetValue("client_id", out var clientId);
            // The client secret is read from the form body only. An OAuth 2 server must also
            // accept it through HTTP Basic authentication in the Authorization header, which this
            // stub ignores.
            form.TryGetValue("client_secret", out var clientSecret);
            form.TryGetValue("redirect_uri", out var redirectUri);
            if (!form.TryGetValue("grant_type", out var grantType) || grantType != "authorization_code")
            {
                Json(response, new { error = "unsupported_grant_type" }, HttpStatusCode.BadRequest);
                return;
            }

            if (code == null || !_codes.TryRemove(code, out var client) || client.ClientId != clientId || client.RedirectUri != redirectUri)
            {
                Json(response, new { error = "invalid_grant", error_description = "The code is unknown, used or not this client's" }, HttpStatusCode.BadRequest);
                return;
            }

            if (client.ClientSecret != clientSecret)
            {
                Json(response, new { error = "invalid_client" }, HttpStatusCode.BadRequest);
                return;
            }

            var accessToken = Guid.NewGuid().ToString("N");
            // The token stays valid for as long as the process runs. It is not dropped after the
            // 3600 seconds that expires_in announces, whereas under OAuth 2 a token stops being
            // honoured once that lifetime has passed.
            _tokens[accessToken] = clientId;
            Json(response, new Dictionary<string, object>
            {
                ["access_token"] = accessToken,
                ["token_type"] = "Bearer",
                ["expires_in"] = 3600,
                ["scope"] = client.Scope
            });
        }

        private void search(HttpListenerResponse response, Record library, ConnectorCall call)
        {
            var scope = call.ParentId == null ? library : find(library, call.ParentId);
            if (scope == null)
            {
                Json(response, notFound(call.ParentId));
                return;
            }

            var query = call.SearchQuery ?? new Query();
            var filters = query.Filters ?? new List<Filter>();
            var results = descendants(scope)
                .Where(r => query.TypeId == null || (query.TypeId == "folder") == r.IsContainer)
                .Where(r => !filters.Any()
                            || (string.Equals(query.Operator, "Or", StringComparison.OrdinalIgnoreCase)
                                ? filters.Any(f => matches(r, f))
                                : filters.All(f => matches(r, f))))
                .OrderBy(r => r.Name)
                .ToList();
            Json(response, new
            {
                statusCode = "Success",
                displayProperties = displayProperties(results),
                results = results.Select(r => new
                {
                    id = r.Id,
                    name = r.Name,
                    isContainer = r.IsContainer,
                    hasChildren = _store.Records.Any(c => c.ParentId == r.Id),
                    parentId = r.ParentId,
                    parentName = _store.Records.FirstOrDefault(p => p.Id == r.ParentId)?.Name,
                    properties = r.Properties
                })
            });
        }

        private void lookup(HttpListenerResponse response, Record library, ConnectorCall call)
        {
            var property = setting(call.LookupSettings, "Property");
            if (string.IsNullOrEmpty(property))
            {
                Json(response, new { statusCode = "Error", errors = new[] { "The lookup setting Property is not set" } });
                return;
            }

            var values = descendants(library)
                .Where(r => !r.IsContainer)
                .Select(r => r.Properties.TryGetValue(property, out var value) ? value : null)
                .Where(v => !string.IsNullOrEmpty(v))
                .Distinct()
                .OrderBy(v => v)
                .Select(v => new { name = v, value = v });
            Json(response, new { statusCode = "Success", values });
        }

        private static bool matches(Record record, Filter filter)
        {
            var actual = (string.Equals(filter.FieldId, "Name", StringComparison.OrdinalIgnoreCase) && !record.Properties.ContainsKey(filter.FieldId ?? string.Empty)
                ? record.Name
                : record.Properties.TryGetValue(filter.FieldId ?? string.Empty, out var value) ? value : null) ?? string.Empty;
            var expected = filter.Value ?? string.Empty;
            switch (filter.Operator)
            {
                case "Equal": return string.Equals(actual, expected, StringComparison.OrdinalIgnoreCase);
                case "NotEqual": return !string.Equals(actual, expected, StringComparison.OrdinalIgnoreCase);
                case "Contains": return actual.IndexOf(expected, StringComparison.OrdinalIgnoreCase) >= 0;
                case "StartsWith": return actual.StartsWith(expected, StringComparison.OrdinalIgnoreCase);
                case "EndsWith": return actual.EndsWith(expected, StringComparison.OrdinalIgnoreCase);
                case "GreaterThan": return compare(actual, expected) > 0;
                case "LessThan": return compare(actual, expected) < 0;
                default: throw new HttpStatusException(HttpStatusCode.BadRequest, "Unknown operator " + filter.Operator);
            }
        }

        /// <summary>
        /// As numbers when both are numbers, as dates when both are dates, else as text.
        /// </summary>
        private static int compare(string a, string b)
        {
            if (decimal.TryParse(a, NumberStyles.Number, CultureInfo.InvariantCulture, out var x) && decimal.TryParse(b, NumberStyles.Number, CultureInfo.InvariantCulture, out var y))
            {
                return x.CompareTo(y);
            }

            if (DateTime.TryParse(a, CultureInfo.InvariantCulture, DateTimeStyles.None, out var d) && DateTime.TryParse(b, CultureInfo.InvariantCulture, DateTimeStyles.None, out var e))
            {
                return d.CompareTo(e);
            }

            return string.Compare(a, b, StringComparison.OrdinalIgnoreCase);
        }

        private void uploads(HttpListenerContext context, string[] path)
        {
            var request = context.Request;
            var response = context.Response;
            lock (_sync)
            {
                if (path.Length == 0 && request.HttpMethod == "GET")
                {
                    var since = ParseQuery(request.Url.Query).TryGetValue("since", out var value)
                        ? DateTime.Parse(value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind).ToUniversalTime()
                        : DateTime.MinValue;
                    Json(response, _store.Uploads.Where(u => u.ModifiedOn > since).ToList());
                    return;
                }

                if (path.Length == 0 && request.HttpMethod == "POST")
                {
                    var task = ReadJson<Upload>(request);
                    if (task.IntegrationId != RecordsType && task.IntegrationId != OAuthRecordsType)
                    {
                        throw new HttpStatusException(HttpStatusCode.BadRequest, "No connector type " + task.IntegrationId);
                    }

                    task.Id = Guid.NewGuid();
                    task.Files = task.Files ?? new List<UploadFile>();
                    changeStatus(task, "Initialised", "Waiting for the files");
                    _store.Uploads.Add(task);
                    save();
                    Json(response, task);
                    return;
                }

                var upload = path.Length >= 2 && Guid.TryParse(path[0], out var id) ? _store.Uploads.FirstOrDefault(u => u.Id == id) : null;
                if (upload == null)
                {
                    throw new HttpStatusException(HttpStatusCode.NotFound, "No such upload");
                }

                if (path.Length == 3 && path[1] == "files" && request.HttpMethod == "PUT")
                {
                    if (upload.StatusCode != "Initialised")
                    {
                        throw new HttpStatusException(HttpStatusCode.Conflict, "The upload has begun");
                    }

                    var name = Path.GetFileName(path[2]);
                    Directory.CreateDirectory(uploadDirectory(upload));
                    using (var file = File.Create(Path.Combine(uploadDirectory(upload), name)))
                    {
                        request.InputStream.CopyTo(file);
                    }

                    Status(response, HttpStatusCode.NoContent);
                    return;
                }

                if (path.Length == 2 && path[1] == "begin" && request.HttpMethod == "POST")
                {
                    if (upload.StatusCode != "Initialised")
                    {
                        throw new HttpStatusException(HttpStatusCode.Conflict, "The upload has begun");
                    }

                    changeStatus(upload, "Processing", "Storing the document");
                    save();
                    Json(response, upload);
                    Task.Run(() => process(upload));
                    return;
                }
            }

            throw new HttpStatusException(HttpStatusCode.NotFound, "No such resource");
        }

        /// <summary>
        /// Stores the upload's files as one document, its fields as the document's properties, in
        /// the upload's folder of the instance's library.
        /// </summary>
        private void process(Upload upload)
        {
            lock (_sync)
            {
                try
                {
                    var call = new ConnectorCall
                    {
                        ClientAuthorisation = upload.ClientAuthorisation,
                        ConnectionSettings = (upload.ConnectionSettings ?? new List<Setting>()).Select(s => new SettingValue { Id = s.Id, Value = s.Value }).ToList()
                    };
                    var refused = authorise(upload.IntegrationId, call);
                    if (refused != null)
                    {
                        throw new InvalidOperationException(refused);
                    }

                    var missing = upload.Files.FirstOrDefault(f => !File.Exists(Path.Combine(uploadDirectory(upload), f.FileName ?? string.Empty)));
                    if (missing != null || !upload.Files.Any())
                    {
                        throw new InvalidOperationException(missing == null ? "The upload has no files" : $"File {missing.FileName} was not received");
                    }

                    var fields = (upload.BuiltinFields ?? new List<UploadField>()).Concat(upload.CustomFields ?? new List<UploadField>()).ToList();
                    var properties = new Dictionary<string, string>();
                    foreach (var field in fields)
                    {
                        var value = string.IsNullOrEmpty(field.Value) && field.DefaultToStaticValue == true ? field.StaticValueDefault : field.Value;
                        if (string.IsNullOrEmpty(value) && field.Mandatory == true)
                        {
                            throw new InvalidOperationException($"Field {field.FieldName ?? field.Id} is mandatory");
                        }

                        if (!string.IsNullOrEmpty(value))
                        {
                            properties[field.FieldName ?? field.Id] = value;
                        }
                    }

                    var folderPath = (upload.UploadSettings ?? new List<Setting>()).FirstOrDefault(s => s.Id == "Folder")?.Value ?? "Inbox";
                    var folder = libraryRoot(setting(call.ConnectionSettings, "Library") ?? "Main");
                    foreach (var name in folderPath.Split(new[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        folder = _store.Records.FirstOrDefault(r => r.ParentId == folder.Id && r.IsContainer && r.Name == name)
                                 ?? add(new Record { Id = Guid.NewGuid().ToString("N"), Library = folder.Library, ParentId = folder.Id, Name = name, IsContainer = true });
                    }

                    properties["FileName"] = upload.Files.First().FileName;
                    var document = add(new Record
                    {
                        Id = Guid.NewGuid().ToString("N"),
                        Library = folder.Library,
                        ParentId = folder.Id,
                        Name = properties.TryGetValue("Title", out var title) ? title : upload.Files.First().FileName,
                        Properties = properties,
                        Files = upload.Files.Select(f => f.FileName).ToList()
                    });
                    var target = Path.Combine(_dataDirectory, "files", document.Id);
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    Directory.Move(uploadDirectory(upload), target);
                    changeStatus(upload, "Completed", $"Stored as {document.Name} in {folderPath}");
                }
                catch (Exception e)
                {
                    changeStatus(upload, "Failed", e.Message);
                }

                save();
            }
        }

        private string uploadDirectory(Upload upload) => Path.Combine(_dataDirectory, "uploads", upload.Id.ToString("N"));

        private static void changeStatus(Upload upload, string status, string message)
        {
            upload.StatusCode = status;
            upload.StatusMessage = message;
            upload.ModifiedOn = DateTime.UtcNow;
        }

        private Record libraryRoot(string name)
        {
            return _store.Records.FirstOrDefault(r => r.ParentId == null && r.Library == name)
                   ?? add(new Record { Id = "library-" + Uri.EscapeDataString(name), Library = name, Name = name, IsContainer = true });
        }

        private Record add(Record record)
        {
            _store.Records.Add(record);
            save();
            return record;
        }

        private Record find(Record library, string id) => _store.Records.FirstOrDefault(r => r.Id == id && r.Library == library.Library);

        private IEnumerable<Record> descendants(Record node)
        {
            foreach (var child in _store.Records.Where(r => r.ParentId == node.Id).ToList())
            {
                yield return child;
                foreach (var below in descendants(child))
                {
                    yield return below;
                }
            }
        }

        private object browseNode(Record record) => new
        {
            id = record.Id,
            name = record.Name,
            canSelect = !record.IsContainer,
            isContainer = record.IsContainer,
            hasChildren = _store.Records.Any(c => c.ParentId == record.Id),
            parentId = record.ParentId,
            parentName = _store.Records.FirstOrDefault(p => p.Id == record.ParentId)?.Name,
            properties = record.Properties
        };

        private static object nameProperty() => new { id = "Name", displayName = "Name", type = "String" };

        /// <summary>
        /// Every property the records have, typed Number or Date when all its values are.
        /// </summary>
        private static IEnumerable<object> displayProperties(IEnumerable<Record> records)
        {
            return records.SelectMany(r => r.Properties)
                .GroupBy(p => p.Key)
                .OrderBy(g => g.Key)
                .Select(g => (object)new
                {
                    id = g.Key,
                    displayName = g.Key,
                    type = g.All(p => decimal.TryParse(p.Value, NumberStyles.Number, CultureInfo.InvariantCulture, out _)) ? "Number"
                        : g.All(p => DateTime.TryParse(p.Value, CultureInfo.InvariantCulture, DateTimeStyles.None, out _)) ? "Date"
                        : "String"
                })
                .ToList();
        }

        private static string setting(IEnumerable<SettingValue> settings, string id) => settings?.FirstOrDefault(s => s.Id == id)?.Value;

        private static string decode(string value)
        {
            try
            {
                return value == null ? null : Encoding.UTF8.GetString(Convert.FromBase64String(value));
            }
            catch (FormatException)
            {
                return null;
            }
        }

        private void save() => File.WriteAllText(storePath, JsonConvert.SerializeObject(_store, SerializerSettings));

        private class Store
        {
            public List<Record> Records { get; set; } = new List<Record>();

            public List<Upload> Uploads { get; set; } = new List<Upload>();
        }

        private class Record
        {
            public string Id { get; set; }

            public string Library { get; set; }

            public string ParentId { get; set; }

            public string Name { get; set; }

            public bool IsContainer { get; set; }

            public Dictionary<string, string> Properties { get; set; } = new Dictionary<string, string>();

            public List<string> Files { get; set; } = new List<string>();
        }

        private class ConnectorCall
        {
            public ClientAuthorisation ClientAuthorisation { get; set; }

            public List<SettingValue> ConnectionSettings { get; set; }

            public List<SettingValue> LookupSettings { get; set; }

            public string NodeId { get; set; }

            public string ParentId { get; set; }

            public Query SearchQuery { get; set; }
        }

        private class ClientAuthorisation
        {
            public string Type { get; set; }

            public string AccessToken { get; set; }
        }

        private class SettingValue
        {
            public string Id { get; set; }

            public string Value { get; set; }
        }

        private class Setting
        {
            public string Id { get; set; }

            public string DisplayName { get; set; }

            public string Description { get; set; }

            public string DefaultValue { get; set; }

            public string Value { get; set; }

            public string SettingEditor { get; set; }
        }

        private class Query
        {
            public string TypeId { get; set; }

            public string Operator { get; set; }

            public List<Filter> Filters { get; set; }
        }

        private class Filter
        {
            public string FieldId { get; set; }

            public string Operator { get; set; }

            public string Value { get; set; }
        }

        private class Upload
        {
            public Guid Id { get; set; }

            public string IntegrationId { get; set; }

            public string ActionId { get; set; }

            public ClientAuthorisation ClientAuthorisation { get; set; }

            public List<Setting> ConnectionSettings { get; set; }

            public List<Setting> UploadSettings { get; set; }

            public List<UploadField> BuiltinFields { get; set; }

            public List<UploadField> CustomFields { get; set; }

            public List<UploadFile> Files { get; set; }

            public string StatusCode { get; set; }

            public string StatusMessage { get; set; }

            public DateTime ModifiedOn { get; set; }
        }

        private class UploadField
        {
            public string Id { get; set; }

            public string FieldName { get; set; }

            public string Type { get; set; }

            public bool? Mandatory { get; set; }

            public bool? DefaultToStaticValue { get; set; }

            public string StaticValueDefault { get; set; }

            public string Value { get; set; }
        }

        private class UploadFile
        {
            public string FileName { get; set; }
        }

        private class OAuthClient
        {
            public string ClientId { get; set; }

            public string ClientSecret { get; set; }

            public string RedirectUri { get; set; }

            public string Scope { get; set; }
        }
    }
}
