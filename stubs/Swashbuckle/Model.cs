// Stand-in for the Swashbuckle.Core package, which no registry here serves: builds a Swagger 2.0 document
// of the site's Web API from its ApiExplorer and serves it, with a plain page to read and try it.
// Own code, written from the site's calls; the model keeps the Swagger field names that the site's
// filters use.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Web.Http.Description;
using Newtonsoft.Json;

namespace Swashbuckle.Swagger
{
    public class SwaggerDocument
    {
        public readonly string swagger = "2.0";
        public Info info;
        public IDictionary<string, PathItem> paths = new SortedDictionary<string, PathItem>();
        public IDictionary<string, Schema> definitions;
        public IDictionary<string, SecurityScheme> securityDefinitions;
    }

    public class Info
    {
        public string version;
        public string title;
    }

    /// <summary>
    /// Only get, put, post, delete and patch are held here. Swashbuckle's PathItem also has head
    /// and options operations, a $ref, shared parameters and vendor extensions.
    /// </summary>
    public class PathItem
    {
        public Operation get;
        public Operation put;
        public Operation post;
        public Operation delete;
        public Operation patch;
    }

    /// <summary>
    /// This stub has no description, deprecated, schemes, security or vendor extension fields, all
    /// of which Swashbuckle's Operation has.
    /// </summary>
    public class Operation
    {
        public IList<string> tags;
        public string summary;
        public string operationId;
        public IList<string> consumes = new List<string>();
        public IList<string> produces = new List<string>();
        public IList<Parameter> parameters = new List<Parameter>();
        public IDictionary<string, Response> responses = new SortedDictionary<string, Response>();
    }

    public class Parameter
    {
        public string name;
        [JsonProperty("in")] public string @in;
        public string description;
        public bool? required;
        public string type;
        public string format;
        public Schema items;
        public Schema schema;
    }

    public class Response
    {
        public string description;
        public Schema schema;
    }

    public class Schema
    {
        [JsonProperty("$ref")] public string @ref;
        public string type;
        public string format;
        public string description;
        public IList<string> required;
        public IDictionary<string, Schema> properties;
        public Schema items;
        public Schema additionalProperties;
        public string discriminator;
        public IList<Schema> allOf;
        [JsonProperty("enum")] public IList<object> @enum;
    }

    public class SecurityScheme
    {
        public string type;
        public string description;
        public string name;
        [JsonProperty("in")] public string @in;
    }

    public interface IDocumentFilter
    {
        void Apply(SwaggerDocument swaggerDoc, SchemaRegistry schemaRegistry, IApiExplorer apiExplorer);
    }

    public interface IOperationFilter
    {
        void Apply(Operation operation, SchemaRegistry schemaRegistry, ApiDescription apiDescription);
    }

    public interface ISchemaFilter
    {
        void Apply(Schema schema, SchemaRegistry schemaRegistry, Type type);
    }

    public static class TypeExtensions
    {
        /// <summary>
        /// The schema id of a type: its name (full name when asked), generic arguments in brackets.
        /// </summary>
        public static string FriendlyId(this Type type, bool fullyQualified = false)
        {
            var name = fullyQualified ? (type.FullName ?? type.Name).Replace("+", ".") : type.Name;
            if (!type.IsGenericType)
                return name;
            name = name.Substring(0, name.IndexOf('`'));
            return $"{name}[{string.Join(",", type.GetGenericArguments().Select(t => t.FriendlyId(fullyQualified)))}]";
        }
    }

    public static class ApiDescriptionExtensions
    {
        public static IEnumerable<T> GetControllerAndActionAttributes<T>(this ApiDescription apiDescription) where T : class
        {
            return apiDescription.ActionDescriptor.ControllerDescriptor.GetCustomAttributes<T>()
                .Concat(apiDescription.ActionDescriptor.GetCustomAttributes<T>());
        }
    }
}

namespace Swashbuckle.Swagger.Annotations
{
    /// <summary>
    /// Documents one response of an action: its status code, description and body type.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Class, AllowMultiple = true)]
    public class SwaggerResponseAttribute : Attribute
    {
        public SwaggerResponseAttribute(HttpStatusCode statusCode, string description = null, Type type = null)
        {
            StatusCode = (int)statusCode;
            Description = description;
            Type = type;
        }

        public int StatusCode { get; }

        public string Description { get; set; }

        public Type Type { get; set; }
    }
}
