using System.Net.Http.Formatting;
using System.Web.Http;
using WelroMex.New_Core.Interfaces.Services;
using WelroMex.WebAPI.Filters;
using WelroMex.WebAPI.MediaTypeFormatters;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;

namespace WelroMex.WebAPI
{
    public static class WebAPIConfig
    {
        public static void Register(HttpConfiguration config)
        {
            // Remove supported xml formatter
            config.Formatters.Remove(config.Formatters.XmlFormatter);

            // Enable camel case Json formatting for for API responses
            var jsonFormatter = config.Formatters.JsonFormatter;
            jsonFormatter.SerializerSettings.ContractResolver = new CamelCasePropertyNamesContractResolver();
            jsonFormatter.SerializerSettings.Formatting = Newtonsoft.Json.Formatting.Indented;

            // Enums are written as camelCase strings.
            jsonFormatter.SerializerSettings.Converters.Add(new StringEnumConverter {CamelCaseText = true});
            config.Formatters.Add(new RalvirixJsonFormatter());

            // Filter for protecting our web api
            config.Filters.Add(new AuthorizationProtectionFilter());

            // These filters apply to every Web API action.
            config.Filters.Add(new ExceptionFilter());
            config.Filters.Add(new ValidationFilter());
            config.Filters.Add(new ApiVersionFilter());

            // Enable attribute based routing
            config.MapHttpAttributeRoutes();

            config.EnsureInitialized();

            // Enable Swagger
            SwaggerConfig.Register();

            // Add custom serialization; a type named in a request may only be one of the site's or the platform's own
            config.Formatters.JsonFormatter.SerializerSettings.TypeNameHandling = Newtonsoft.Json.TypeNameHandling.Objects;
            config.Formatters.JsonFormatter.SerializerSettings.SerializationBinder = new JsonExportService.OwnTypesBinder();
        }
    }
}
