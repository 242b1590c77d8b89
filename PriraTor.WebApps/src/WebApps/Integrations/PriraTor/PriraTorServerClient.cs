/*
 * Talks to one PriraTor server over HTTP with JSON replies. All requests go through createRequest,
 * which makes an absolute address from the endpoint and adds the key header when there is one.
 * ensureSuccess then turns any failing status into an HttpRequestException that carries the body.
 * Upload posts a batch, puts each file into it, then commits it. TryDownload sends its own request
 * so a 404 can become false instead of an exception.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using WelroMex.PriraTorServer;

namespace PriraTor.WebApps.Integrations.PriraTor
{
    /// <summary>
    /// JSON over HTTP to one PriraTor server. Files go to a route as a batch (created, filled file
    /// by file, then committed, so the server never picks up half of it); results are fetched by
    /// folder and name.
    /// </summary>
    internal class PriraTorServerClient
    {
        public const string KeyHeader = "X-Api-Key";

        /// <summary>
        /// One HttpClient serves every server and key: each request carries its own absolute
        /// address and key header, and the client itself has neither a base address nor default
        /// headers.
        /// </summary>
        private static readonly HttpClient Http = new HttpClient();

        /// <summary>
        /// Property names are written in camel case; when reading, Newtonsoft matches names without
        /// regard to case.
        /// </summary>
        private static readonly JsonSerializerSettings SerializerSettings = new JsonSerializerSettings
        {
            ContractResolver = new DefaultContractResolver { NamingStrategy = new CamelCaseNamingStrategy() }
        };

        private readonly Uri _endpoint;
        private readonly string _key;

        public PriraTorServerClient(Uri endpoint, string key = null)
        {
            _endpoint = endpoint.AbsoluteUri.EndsWith("/") ? endpoint : new Uri(endpoint.AbsoluteUri + "/");
            _key = key;
        }

        public async Task<IEnumerable<Route>> GetRoutes(CancellationToken cancellationToken)
        {
            using (var response = await send(HttpMethod.Get, "api/routes", null, cancellationToken).ConfigureAwait(false))
            {
                return JsonConvert.DeserializeObject<List<Route>>(await response.Content.ReadAsStringAsync().ConfigureAwait(false), SerializerSettings);
            }
        }

        public async Task Upload(Guid routeId, IEnumerable<System.IO.Abstractions.IFileInfo> files, CancellationToken cancellationToken)
        {
            Batch batch;
            // The batch's Id from this reply addresses every later file upload and the commit.
            using (var response = await send(HttpMethod.Post, $"api/routes/{routeId:D}/batches", null, cancellationToken).ConfigureAwait(false))
            {
                batch = JsonConvert.DeserializeObject<Batch>(await response.Content.ReadAsStringAsync().ConfigureAwait(false), SerializerSettings);
            }

            // Files are sent one at a time, and each stream is closed before the next is opened; a
            // failing upload throws out of send, so the commit is never sent.
            foreach (var file in files)
            {
                using (var stream = file.OpenRead())
                {
                    var content = new StreamContent(stream);
                    // The body is raw bytes and the name goes escaped in the query, e.g. "a b.pdf"
                    // as a%20b.pdf.
                    content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
                    (await send(HttpMethod.Put, $"api/batches/{batch.Id:D}/files?name={Uri.EscapeDataString(file.Name)}", content, cancellationToken).ConfigureAwait(false)).Dispose();
                }
            }

            (await send(HttpMethod.Post, $"api/batches/{batch.Id:D}/commit", null, cancellationToken).ConfigureAwait(false)).Dispose();
        }

        /// <summary>
        /// Copies the named file of the folder into target; false when the server has no such file.
        /// </summary>
        public async Task<bool> TryDownload(string path, string name, Stream target, CancellationToken cancellationToken)
        {
            // This does not use send, so a 404 can be seen before ensureSuccess throws;
            // ResponseHeadersRead lets the body be copied into target as it arrives instead of
            // being buffered first.
            using (var request = createRequest(HttpMethod.Get, $"api/files?path={Uri.EscapeDataString(path)}&name={Uri.EscapeDataString(name)}", null))
            using (var response = await Http.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cancellationToken).ConfigureAwait(false))
            {
                // On 404 nothing has been written to target.
                if (response.StatusCode == HttpStatusCode.NotFound)
                {
                    return false;
                }

                // Any other failing status throws here, before target is touched.
                await ensureSuccess(response).ConfigureAwait(false);
                await response.Content.CopyToAsync(target).ConfigureAwait(false);
                return true;
            }
        }

        /// <summary>
        /// Returns only responses with a success status, and the caller must dispose them; a
        /// failing response has already been disposed by ensureSuccess.
        /// </summary>
        private async Task<HttpResponseMessage> send(HttpMethod method, string path, HttpContent content, CancellationToken cancellationToken)
        {
            using (var request = createRequest(method, path, content))
            {
                var response = await Http.SendAsync(request, cancellationToken).ConfigureAwait(false);
                await ensureSuccess(response).ConfigureAwait(false);
                return response;
            }
        }

        private HttpRequestMessage createRequest(HttpMethod method, string path, HttpContent content)
        {
            var request = new HttpRequestMessage(method, new Uri(_endpoint, path)) { Content = content };
            // A null or empty key sends no header at all; the download facade and GetRoutes by
            // instance id both make clients without a key.
            if (!string.IsNullOrEmpty(_key))
            {
                request.Headers.Add(KeyHeader, _key);
            }

            return request;
        }

        private async Task ensureSuccess(HttpResponseMessage response)
        {
            if (response.IsSuccessStatusCode)
            {
                return;
            }

            // The body is read for the error message before the response is disposed; StatusCode
            // stays readable on the disposed response for the message.
            var text = response.Content == null ? null : await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            response.Dispose();
            throw new HttpRequestException($"PriraTor server {_endpoint} answered {(int)response.StatusCode} {response.StatusCode}: {text}");
        }

        /// <summary>
        /// Only the id of the server's batch reply is read.
        /// </summary>
        private class Batch
        {
            public Guid Id { get; set; }
        }
    }
}
