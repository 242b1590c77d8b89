using System;
using System.Linq;
using System.Net;
using System.Web.Http.Description;
using Swashbuckle.Swagger;

namespace WelroMex.WebAPI.Swagger.Filters
{
    /// <summary>
    /// Documents a response whose body is a file rather than JSON.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public class SwaggerFileResponse : Attribute
    {
        public SwaggerFileResponse(HttpStatusCode statusCode, string description)
        {
            StatusCode = statusCode;
            Description = description;
        }

        public HttpStatusCode StatusCode { get; }

        public string Description { get; }
    }

    /// <summary>
    /// For actions marked [SwaggerFileResponse], documents those responses as files.
    /// </summary>
    public class UpdateFileResponseTypeFilter : IOperationFilter
    {
        public void Apply(Operation operation, SchemaRegistry schemaRegistry, ApiDescription apiDescription)
        {
            // Attributes on the controller count as well as those on the action, so a
            // controller-level attribute marks every action.
            var fileResponses = apiDescription.GetControllerAndActionAttributes<SwaggerFileResponse>().ToList();
            if (!fileResponses.Any())
                return;

            // This replaces the whole produces list, so such operations list only octet-stream.
            operation.produces = new[] { "application/octet-stream" };
            // Each entry overwrites any response already documented for its status code. When a
            // code is repeated, the last attribute wins.
            foreach (var response in fileResponses)
                operation.responses[((int)response.StatusCode).ToString()] = new Response
                {
                    description = response.Description,
                    schema = new Schema { type = "file" }
                };
        }
    }
}
