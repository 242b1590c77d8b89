// Stand-in for Swashbuckle.Core (see Model.cs): configuration, document generation and the two routes,
// swagger/docs/{apiVersion} (the JSON document) and swagger/ui/index (a plain page that lists and tries
// the operations).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Description;
using System.Xml.Linq;
using Newtonsoft.Json;
using Swashbuckle.Swagger;
using Swashbuckle.Swagger.Annotations;

namespace Swashbuckle.Application
{
    public static class HttpConfigurationExtensions
    {
        public static SwaggerEnabledConfiguration EnableSwagger(this HttpConfiguration httpConfig, Action<SwaggerDocsConfig> configure)
        {
            var config = new SwaggerDocsConfig();
            configure(config);
            httpConfig.Routes.MapHttpRoute("swagger_docs", "swagger/docs/{apiVersion}", null, null, new SwaggerDocsHandler(httpConfig, config));
            return new SwaggerEnabledConfiguration(httpConfig, config);
        }
    }

    public class SwaggerEnabledConfiguration
    {
        private readonly HttpConfiguration _httpConfig;
        private readonly SwaggerDocsConfig _docsConfig;

        internal SwaggerEnabledConfiguration(HttpConfiguration httpConfig, SwaggerDocsConfig docsConfig)
        {
            _httpConfig = httpConfig;
            _docsConfig = docsConfig;
        }

        public void EnableSwaggerUi(Action<SwaggerUiConfig> configure)
        {
            var config = new SwaggerUiConfig();
            configure(config);
            // Only swagger/ui/index is mapped here, whereas Swashbuckle.Core's EnableSwaggerUi
            // maps swagger/ui/{*assetPath} to its embedded swagger-ui files and also redirects a
            // bare swagger path to swagger/ui/index.
            _httpConfig.Routes.MapHttpRoute("swagger_ui", "swagger/ui/index", null, null, new SwaggerUiHandler(_docsConfig, config));
        }
    }

    public class SwaggerDocsConfig
    {
        internal string Version = "v1";
        internal string Title;
        internal bool FullTypeNames;
        internal readonly List<ApiKeySchemeBuilder> ApiKeys = new List<ApiKeySchemeBuilder>();
        internal readonly List<string> XmlCommentPaths = new List<string>();
        internal readonly List<IDocumentFilter> DocumentFilters = new List<IDocumentFilter>();
        internal readonly List<IOperationFilter> OperationFilters = new List<IOperationFilter>();
        internal readonly List<ISchemaFilter> SchemaFilters = new List<ISchemaFilter>();

        /// <summary>
        /// Returns nothing here, whereas Swashbuckle.Core returns an InfoBuilder so that a
        /// description, contact and license can be chained on.
        /// </summary>
        public void SingleApiVersion(string version, string title)
        {
            Version = version;
            Title = title;
        }

        public void UseFullTypeNameInSchemaIds() => FullTypeNames = true;

        public ApiKeySchemeBuilder ApiKey(string name)
        {
            var builder = new ApiKeySchemeBuilder(name);
            ApiKeys.Add(builder);
            return builder;
        }

        public void IncludeXmlComments(string xmlCommentsPath) => XmlCommentPaths.Add(xmlCommentsPath);

        public void DocumentFilter<T>() where T : IDocumentFilter, new() => DocumentFilters.Add(new T());

        public void OperationFilter<T>() where T : IOperationFilter, new() => OperationFilters.Add(new T());

        public void SchemaFilter<T>() where T : ISchemaFilter, new() => SchemaFilters.Add(new T());
    }

    public class ApiKeySchemeBuilder
    {
        internal readonly string Key;
        internal readonly SecurityScheme Scheme = new SecurityScheme { type = "apiKey" };

        internal ApiKeySchemeBuilder(string key)
        {
            Key = key;
        }

        public ApiKeySchemeBuilder Description(string description)
        {
            Scheme.description = description;
            return this;
        }

        public ApiKeySchemeBuilder Name(string name)
        {
            Scheme.name = name;
            return this;
        }

        public ApiKeySchemeBuilder In(string apiKeyIn)
        {
            Scheme.@in = apiKeyIn;
            return this;
        }
    }

    public class SwaggerUiConfig
    {
        internal string ApiKeyName;
        internal string ApiKeyIn;

        public void EnableApiKeySupport(string name, string apiKeyIn)
        {
            ApiKeyName = name;
            ApiKeyIn = apiKeyIn;
        }
    }

    internal class SwaggerDocsHandler : HttpMessageHandler
    {
        private readonly HttpConfiguration _httpConfig;
        private readonly SwaggerDocsConfig _config;

        public SwaggerDocsHandler(HttpConfiguration httpConfig, SwaggerDocsConfig config)
        {
            _httpConfig = httpConfig;
            _config = config;
        }

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            if (!string.Equals(request.GetRouteData().Values["apiVersion"] as string, _config.Version, StringComparison.OrdinalIgnoreCase))
                return Task.FromResult(request.CreateResponse(HttpStatusCode.NotFound));

            var document = new SwaggerGenerator(_httpConfig, _config).Generate();
            var json = JsonConvert.SerializeObject(document, Formatting.Indented, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
            return Task.FromResult(new HttpResponseMessage { Content = new StringContent(json, Encoding.UTF8, "application/json") });
        }
    }

    internal class SwaggerGenerator
    {
        private readonly HttpConfiguration _httpConfig;
        private readonly SwaggerDocsConfig _config;
        private readonly Dictionary<string, string> _summaries = new Dictionary<string, string>();

        public SwaggerGenerator(HttpConfiguration httpConfig, SwaggerDocsConfig config)
        {
            _httpConfig = httpConfig;
            _config = config;
            // Only member summaries are read, and only method summaries are used, whereas
            // Swashbuckle.Core also takes remarks, param and returns texts for operations, and
            // type and property summaries for schemas.
            foreach (var path in config.XmlCommentPaths.Where(File.Exists))
                foreach (var member in XDocument.Load(path).Descendants("member"))
                    _summaries[(string)member.Attribute("name")] = member.Element("summary")?.Value.Trim();
        }

        public SwaggerDocument Generate()
        {
            var explorer = _httpConfig.Services.GetApiExplorer();
            var registry = new SchemaRegistry(_httpConfig.Formatters.JsonFormatter.SerializerSettings.ContractResolver, _config.FullTypeNames, _config.SchemaFilters);
            // Swashbuckle.Core fills host, basePath and schemes from the request, but this
            // generator sets none of them.
            var document = new SwaggerDocument
            {
                info = new Info { version = _config.Version, title = _config.Title },
                securityDefinitions = _config.ApiKeys.Any() ? _config.ApiKeys.ToDictionary(k => k.Key, k => k.Scheme) : null
            };

            foreach (var description in explorer.ApiDescriptions)
            {
                var path = "/" + description.RelativePath.Split('?')[0];
                if (!document.paths.TryGetValue(path, out var item))
                    document.paths[path] = item = new PathItem();
                var operation = operationOf(description, registry);
                // Two actions with the same path and method leave only the last one here, where
                // Swashbuckle.Core throws unless ResolveConflictingActions is configured. HEAD and
                // OPTIONS actions are dropped, though Swashbuckle.Core's PathItem has head and
                // options.
                switch (description.HttpMethod.Method.ToLowerInvariant())
                {
                    case "get": item.get = operation; break;
                    case "put": item.put = operation; break;
                    case "post": item.post = operation; break;
                    case "delete": item.delete = operation; break;
                    case "patch": item.patch = operation; break;
                }
            }

            document.definitions = registry.Definitions;
            foreach (var filter in _config.DocumentFilters)
                filter.Apply(document, registry, explorer);
            return document;
        }

        private Operation operationOf(ApiDescription description, SchemaRegistry registry)
        {
            var action = description.ActionDescriptor;
            var operation = new Operation
            {
                tags = new List<string> { action.ControllerDescriptor.ControllerName },
                operationId = action.ControllerDescriptor.ControllerName + "_" + action.ActionName,
                summary = summaryOf(action),
                consumes = description.SupportedRequestBodyFormatters.SelectMany(f => f.SupportedMediaTypes).Select(m => m.MediaType).Distinct().ToList(),
                produces = description.SupportedResponseFormatters.SelectMany(f => f.SupportedMediaTypes).Select(m => m.MediaType).Distinct().ToList()
            };

            foreach (var parameter in description.ParameterDescriptions.Where(p => p.ParameterDescriptor != null && p.Source != ApiParameterSource.Unknown))
            {
                var type = parameter.ParameterDescriptor.ParameterType;
                if (parameter.Source == ApiParameterSource.FromBody)
                {
                    operation.parameters.Add(new Parameter { name = parameter.Name, @in = "body", required = true, schema = registry.GetOrRegister(type) });
                    continue;
                }

                var schema = registry.GetOrRegister(type);
                operation.parameters.Add(new Parameter
                {
                    name = parameter.Name,
                    @in = description.RelativePath.Split('?')[0].Contains("{" + parameter.Name) ? "path" : "query",
                    required = !parameter.ParameterDescriptor.IsOptional,
                    type = schema.type ?? "string",
                    format = schema.format,
                    items = schema.items
                });
            }

            var responses = action.GetCustomAttributes<SwaggerResponseAttribute>();
            if (responses.Any())
                foreach (var response in responses)
                    operation.responses[response.StatusCode.ToString()] = new Response
                    {
                        description = response.Description ?? ((HttpStatusCode)response.StatusCode).ToString(),
                        schema = response.Type == null || response.Type == typeof(void) ? null : registry.GetOrRegister(response.Type)
                    };
            else
            {
                var type = description.ResponseDescription.ResponseType ?? description.ResponseDescription.DeclaredType;
                operation.responses[type == null ? "204" : "200"] = new Response
                    { description = type == null ? "No Content" : "OK", schema = type == null ? null : registry.GetOrRegister(type) };
            }

            foreach (var filter in _config.OperationFilters)
                filter.Apply(operation, registry, description);
            return operation;
        }

        private string summaryOf(HttpActionDescriptor action)
        {
            var method = (action as ReflectedHttpActionDescriptor)?.MethodInfo;
            if (method == null)
                return null;
            var parameters = method.GetParameters().Select(p => p.ParameterType.FullName?.Replace("+", ".")).ToList();
            var key = $"M:{method.DeclaringType.FullName.Replace("+", ".")}.{method.Name}" + (parameters.Any() ? $"({string.Join(",", parameters)})" : "");
            return _summaries.TryGetValue(key, out var summary) ? summary : null;
        }
    }

    internal class SwaggerUiHandler : HttpMessageHandler
    {
        private readonly SwaggerDocsConfig _docsConfig;
        private readonly SwaggerUiConfig _config;

        public SwaggerUiHandler(SwaggerDocsConfig docsConfig, SwaggerUiConfig config)
        {
            _docsConfig = docsConfig;
            _config = config;
        }

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            string page;
            using (var stream = typeof(SwaggerUiHandler).Assembly.GetManifestResourceStream("Swashbuckle.index.html"))
            using (var reader = new StreamReader(stream))
                page = reader.ReadToEnd();
            page = page.Replace("%(Title)", WebUtility.HtmlEncode(_docsConfig.Title))
                .Replace("%(DocsUrl)", "../docs/" + _docsConfig.Version)
                .Replace("%(ApiKeyName)", _config.ApiKeyName ?? "")
                .Replace("%(ApiKeyIn)", _config.ApiKeyIn ?? "");
            return Task.FromResult(new HttpResponseMessage { Content = new StringContent(page, Encoding.UTF8, "text/html") });
        }
    }
}
