// Shared by the stand-ins for outside servers (stubs/IntegrationServices, stubs/PriraTorServer): a small
// HttpListener server on 127.0.0.1 at a chosen port that answers JSON requests.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;

namespace Stubs.Http
{
    public abstract class JsonHttpServer : IDisposable
    {
        protected static readonly JsonSerializerSettings SerializerSettings = new JsonSerializerSettings
        {
            ContractResolver = new DefaultContractResolver { NamingStrategy = new CamelCaseNamingStrategy() },
            Converters = { new StringEnumConverter() },
            NullValueHandling = NullValueHandling.Ignore
        };

        private HttpListener _listener;

        protected JsonHttpServer(int port)
        {
            BaseUrl = new Uri($"http://127.0.0.1:{port}/");
        }

        public Uri BaseUrl { get; }

        public void Start()
        {
            _listener = new HttpListener();
            _listener.Prefixes.Add(BaseUrl.AbsoluteUri);
            _listener.Start();
            Task.Run(listen);
        }

        public void Dispose()
        {
            _listener?.Close();
            _listener = null;
        }

        /// <summary>
        /// Answers one request; the path segments are unescaped and exclude the query.
        /// </summary>
        protected abstract void Handle(HttpListenerContext context, string[] path);

        private async Task listen()
        {
            var listener = _listener;
            while (listener != null && listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync().ConfigureAwait(false);
                }
                catch (Exception) when (!listener.IsListening)
                {
                    return;
                }
                catch (ObjectDisposedException)
                {
                    return;
                }

                var _ = Task.Run(() => answer(context));
            }
        }

        private void answer(HttpListenerContext context)
        {
            try
            {
                var path = context.Request.Url.AbsolutePath.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(Uri.UnescapeDataString)
                    .ToArray();
                Handle(context, path);
            }
            catch (HttpStatusException e)
            {
                Json(context.Response, new { error = e.Message }, e.StatusCode);
            }
            catch (Exception e)
            {
                Json(context.Response, new { error = e.Message }, HttpStatusCode.InternalServerError);
            }
            finally
            {
                try
                {
                    context.Response.Close();
                }
                catch (Exception)
                {
                    // The client went away.
                }
            }
        }

        protected static T ReadJson<T>(HttpListenerRequest request)
        {
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
            {
                return JsonConvert.DeserializeObject<T>(reader.ReadToEnd(), SerializerSettings);
            }
        }

        protected static IDictionary<string, string> ReadForm(HttpListenerRequest request)
        {
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
            {
                return ParseQuery(reader.ReadToEnd());
            }
        }

        protected static IDictionary<string, string> ParseQuery(string query)
        {
            return (query ?? string.Empty).TrimStart('?')
                .Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(pair => pair.Split(new[] { '=' }, 2))
                .GroupBy(pair => unescape(pair[0]))
                .ToDictionary(g => g.Key, g => unescape(g.First().ElementAtOrDefault(1) ?? string.Empty));
        }

        protected static void Json(HttpListenerResponse response, object value, HttpStatusCode status = HttpStatusCode.OK)
        {
            var bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(value, SerializerSettings));
            response.StatusCode = (int)status;
            response.ContentType = "application/json; charset=utf-8";
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
        }

        protected static void Status(HttpListenerResponse response, HttpStatusCode status)
        {
            response.StatusCode = (int)status;
            response.ContentLength64 = 0;
        }

        private static string unescape(string value) => Uri.UnescapeDataString(value.Replace('+', ' '));

        /// <summary>
        /// Ends a request with the given HTTP status.
        /// </summary>
        protected class HttpStatusException : Exception
        {
            public HttpStatusException(HttpStatusCode statusCode, string message) : base(message)
            {
                StatusCode = statusCode;
            }

            public HttpStatusCode StatusCode { get; }
        }
    }
}
