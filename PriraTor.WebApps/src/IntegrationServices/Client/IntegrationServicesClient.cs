/*
 * Sends every call to the integration service through one generic send method. It resolves the
 * path below BaseUrl, adds the API key and optional API-version headers, writes the body as JSON
 * unless it is already HttpContent, and reads the reply into the expected type. Connector calls
 * build their paths with connector, which escapes the integration id and can add an actionId
 * query; getActions and getSettings cover the per-function action and settings lists. An upload
 * takes ordered calls: create the task, PUT each file under the returned id, then begin it. All
 * instances share one static HttpClient.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;

namespace PriraTor.IntegrationServices.Client
{
    /// <summary>
    /// Client of the integration service: JSON over HTTP below the service's base address, the
    /// site's API key sent with every request. Connector calls name the connector type
    /// (integrationId) and carry the instance's connection settings in the request body; their
    /// outcome is in the response's StatusCode, while an HTTP failure throws
    /// <see cref="IntegrationServicesException"/>. The apiVersion argument, when given, asks the
    /// service for that API version.
    /// </summary>
    public class IntegrationServicesClient
    {
        public const string ApiKeyHeader = "X-Api-Key";
        public const string ApiVersionHeader = "Api-Version";

        /// <summary>
        /// One connection pool for all clients; a client only holds its address and key.
        /// </summary>
        private static readonly HttpClient Http = new HttpClient();

        /// <summary>
        /// Used for both request and response JSON: property names in camel case (NodeId becomes
        /// nodeId), enums by member name (Implicit stays "Implicit"), and null members left out
        /// when writing.
        /// </summary>
        public static readonly JsonSerializerSettings SerializerSettings = new JsonSerializerSettings
        {
            ContractResolver = new DefaultContractResolver { NamingStrategy = new CamelCaseNamingStrategy() },
            Converters = { new StringEnumConverter() },
            NullValueHandling = NullValueHandling.Ignore
        };

        private readonly string _apiKey;

        public IntegrationServicesClient(Uri baseUrl, string apiKey)
        {
            // A trailing slash keeps the base path when relative addresses are resolved against it.
            BaseUrl = baseUrl.AbsoluteUri.EndsWith("/") ? baseUrl : new Uri(baseUrl.AbsoluteUri + "/");
            // A null key is kept; send then adds no key header.
            _apiKey = apiKey;
        }

        public Uri BaseUrl { get; }

        /// <summary>
        /// An empty reply body makes these list calls return null, not an empty sequence.
        /// </summary>
        public Task<IEnumerable<IntegrationInfo>> GetIntegrationsAsync(string apiVersion, CancellationToken cancellationToken)
            => send<IEnumerable<IntegrationInfo>>(HttpMethod.Get, "api/integrations", null, apiVersion, cancellationToken);

        public Task<ServiceInfo> GetServiceInfoAsync(string apiVersion, CancellationToken cancellationToken)
            => send<ServiceInfo>(HttpMethod.Get, "api/info", null, apiVersion, cancellationToken);

        /// <summary>
        /// The settings an instance of the connector needs to connect (its template).
        /// </summary>
        public Task<IEnumerable<Setting>> GetConnectionSettingsAsync(string integrationId, string apiVersion, CancellationToken cancellationToken)
            => send<IEnumerable<Setting>>(HttpMethod.Get, connector(integrationId, "connection/settings"), null, apiVersion, cancellationToken);

        public Task<IEnumerable<ActionInfo>> GetBrowseActionsAsync(string integrationId, string apiVersion, CancellationToken cancellationToken)
            => getActions(integrationId, "browse", apiVersion, cancellationToken);

        public Task<IEnumerable<Setting>> GetBrowseSettingsAsync(string integrationId, string actionId, string apiVersion, CancellationToken cancellationToken)
            => getSettings(integrationId, "browse", actionId, apiVersion, cancellationToken);

        /// <summary>
        /// A null actionId gives a path with no query, such as api/integrations/x/browse/node.
        /// </summary>
        public Task<GetNodeResponse> GetNodeByIdAsync(string integrationId, GetNodeRequest request, string actionId, string apiVersion, CancellationToken cancellationToken)
            => send<GetNodeResponse>(HttpMethod.Post, connector(integrationId, "browse/node", actionId), request, apiVersion, cancellationToken);

        public Task<GetNodeChildrenResponse> GetNodeChildrenAsync(string integrationId, GetNodeChildrenRequest request, string actionId, string apiVersion, CancellationToken cancellationToken)
            => send<GetNodeChildrenResponse>(HttpMethod.Post, connector(integrationId, "browse/children", actionId), request, apiVersion, cancellationToken);

        public Task<IEnumerable<ActionInfo>> GetSearchActionsAsync(string integrationId, string apiVersion, CancellationToken cancellationToken)
            => getActions(integrationId, "search", apiVersion, cancellationToken);

        public Task<IEnumerable<Setting>> GetSearchSettingsAsync(string integrationId, string actionId, string apiVersion, CancellationToken cancellationToken)
            => getSettings(integrationId, "search", actionId, apiVersion, cancellationToken);

        public Task<GetSearchTypesResponse> GetSearchTypesAsync(string integrationId, GetSearchTypesRequest request, string actionId, string apiVersion, CancellationToken cancellationToken)
            => send<GetSearchTypesResponse>(HttpMethod.Post, connector(integrationId, "search/types", actionId), request, apiVersion, cancellationToken);

        public Task<SearchResponse> ExecuteSearchAsync(string integrationId, SearchRequest request, string actionId, string apiVersion, CancellationToken cancellationToken)
            => send<SearchResponse>(HttpMethod.Post, connector(integrationId, "search", actionId), request, apiVersion, cancellationToken);

        public Task<IEnumerable<ActionInfo>> GetLookupActionsAsync(string integrationId, string apiVersion, CancellationToken cancellationToken)
            => getActions(integrationId, "lookup", apiVersion, cancellationToken);

        public Task<IEnumerable<Setting>> GetLookupSettingsAsync(string integrationId, string actionId, string apiVersion, CancellationToken cancellationToken)
            => getSettings(integrationId, "lookup", actionId, apiVersion, cancellationToken);

        public Task<LookupResponse> ExecuteLookupAsync(string integrationId, LookupRequest request, string actionId, string apiVersion, CancellationToken cancellationToken)
            => send<LookupResponse>(HttpMethod.Post, connector(integrationId, "lookup", actionId), request, apiVersion, cancellationToken);

        public Task<IEnumerable<ActionInfo>> GetUploadActionsAsync(string integrationId, string apiVersion, CancellationToken cancellationToken)
            => getActions(integrationId, "upload", apiVersion, cancellationToken);

        public Task<GetDefaultUploadPropertiesResponse> GetDefaultPropertiesAsync(string integrationId, GetDefaultUploadPropertiesRequest request, string actionId, string apiVersion, CancellationToken cancellationToken)
            => send<GetDefaultUploadPropertiesResponse>(HttpMethod.Post, connector(integrationId, "upload/properties", actionId), request, apiVersion, cancellationToken);

        public Task<IEnumerable<ActionInfo>> GetDownloadActionsAsync(string integrationId, string apiVersion, CancellationToken cancellationToken)
            => getActions(integrationId, "download", apiVersion, cancellationToken);

        public Task<CheckUserAuthResponse> CheckUserAuthAsync(string integrationId, CheckUserAuthRequest request, string apiVersion, CancellationToken cancellationToken)
            => send<CheckUserAuthResponse>(HttpMethod.Post, connector(integrationId, "auth/check"), request, apiVersion, cancellationToken);

        public Task<InteractiveAuthorisationParameters> GetInteractiveAuthorisationParametersAsync(string integrationId, GetInteractiveAuthorisationParametersRequest request, string apiVersion, CancellationToken cancellationToken)
            => send<InteractiveAuthorisationParameters>(HttpMethod.Post, connector(integrationId, "auth/interactive"), request, apiVersion, cancellationToken);

        /// <summary>
        /// Registers the upload; the returned task carries the id its files are sent under.
        /// </summary>
        public Task<UploadTask> CreateUploadTaskAsync(UploadTask task, string apiVersion, CancellationToken cancellationToken)
            => send<UploadTask>(HttpMethod.Post, "api/uploads", task, apiVersion, cancellationToken);

        /// <summary>
        /// Upload tasks changed since the given time (all of them for null).
        /// </summary>
        public Task<IEnumerable<UploadTask>> GetUploadTasksAsync(DateTime? since, string apiVersion, CancellationToken cancellationToken)
            => send<IEnumerable<UploadTask>>(HttpMethod.Get,
                "api/uploads" + (since == null ? string.Empty : "?since=" + Uri.EscapeDataString(since.Value.ToUniversalTime().ToString("o"))),
                null, apiVersion, cancellationToken);

        /// <summary>
        /// StreamContent reads the caller's stream from its current position. Because send disposes
        /// the request, and a disposed request disposes its content, the caller's stream is
        /// disposed once this call finishes.
        /// </summary>
        public async Task AddFileToUploadTaskAsync(Guid taskId, string fileName, Stream content, string apiVersion, CancellationToken cancellationToken)
        {
            var body = new StreamContent(content);
            body.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
            // The file name is escaped into one path segment, so "a b/c.pdf" becomes
            // a%20b%2Fc.pdf; format D writes taskId as 32 hex digits in 8-4-4-4-12 groups. Any
            // reply body is read as object and dropped.
            await send<object>(HttpMethod.Put, $"api/uploads/{taskId:D}/files/{Uri.EscapeDataString(fileName)}", body, apiVersion, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Tells the service that every file is there, so it starts the upload.
        /// </summary>
        public Task<UploadTask> BeginUploadTaskAsync(Guid taskId, string apiVersion, CancellationToken cancellationToken)
            => send<UploadTask>(HttpMethod.Post, $"api/uploads/{taskId:D}/begin", null, apiVersion, cancellationToken);

        /// <summary>
        /// For integrationId "x" and function "search", this sends GET
        /// api/integrations/x/search/actions.
        /// </summary>
        private Task<IEnumerable<ActionInfo>> getActions(string integrationId, string function, string apiVersion, CancellationToken cancellationToken)
            => send<IEnumerable<ActionInfo>>(HttpMethod.Get, connector(integrationId, function + "/actions"), null, apiVersion, cancellationToken);

        /// <summary>
        /// For example, GET api/integrations/x/lookup/settings?actionId=a1 when actionId is "a1".
        /// </summary>
        private Task<IEnumerable<Setting>> getSettings(string integrationId, string function, string actionId, string apiVersion, CancellationToken cancellationToken)
            => send<IEnumerable<Setting>>(HttpMethod.Get, connector(integrationId, function + "/settings", actionId), null, apiVersion, cancellationToken);

        /// <summary>
        /// Escaping keeps an id containing / or ? inside one path segment. Uri.EscapeDataString
        /// throws ArgumentNullException on a null integrationId, while a null actionId only leaves
        /// out the query.
        /// </summary>
        private static string connector(string integrationId, string path, string actionId = null)
            => $"api/integrations/{Uri.EscapeDataString(integrationId)}/{path}"
               + (actionId == null ? string.Empty : "?actionId=" + Uri.EscapeDataString(actionId));

        /// <summary>
        /// Every public call ends here. Connector failures come back in the response's StatusCode;
        /// this method throws only for a non-success HTTP status, and Json.NET throws on malformed
        /// JSON.
        /// </summary>
        private async Task<T> send<T>(HttpMethod method, string path, object body, string apiVersion, CancellationToken cancellationToken)
        {
            // Relative resolution keeps the query of the path, so a "?since=" or "?actionId=" part
            // reaches the service.
            using (var request = new HttpRequestMessage(method, new Uri(BaseUrl, path)))
            {
                request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                if (_apiKey != null)
                {
                    request.Headers.Add(ApiKeyHeader, _apiKey);
                }

                if (apiVersion != null)
                {
                    request.Headers.Add(ApiVersionHeader, apiVersion);
                }

                // HttpContent, such as the upload's file stream, is sent unchanged; any other
                // non-null body becomes UTF-8 JSON; null sends no body, as for the GET calls and
                // begin.
                if (body is HttpContent content)
                {
                    request.Content = content;
                }
                else if (body != null)
                {
                    request.Content = new StringContent(JsonConvert.SerializeObject(body, SerializerSettings), Encoding.UTF8, "application/json");
                }

                // ConfigureAwait(false) lets the continuations run without the caller's
                // synchronization context.
                using (var response = await Http.SendAsync(request, cancellationToken).ConfigureAwait(false))
                {
                    // The body is read before the status check so the service's error text goes
                    // into the exception; this read is not given the cancellation token.
                    var text = response.Content == null ? null : await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    if (!response.IsSuccessStatusCode)
                    {
                        throw new IntegrationServicesException(response.StatusCode, text);
                    }

                    // An empty body gives default(T), which is null for every reference type this
                    // client asks for.
                    return string.IsNullOrEmpty(text) ? default : JsonConvert.DeserializeObject<T>(text, SerializerSettings);
                }
            }
        }
    }
}
