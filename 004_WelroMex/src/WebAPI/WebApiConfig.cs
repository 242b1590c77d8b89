using System.Net.Http.Formatting;
using System.Web.Http;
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

            // Filter for protecting our web api
            config.Filters.Add(new AuthorizationProtectionFilter());

            // Enable attribute based routing
            config.MapHttpAttributeRoutes();

            config.EnsureInitialized();

            // Enable Swagger
            SwaggerConfig.Register();

            // Add custom serialization
            config.Formatters.JsonFormatter.SerializerSettings.TypeNameHandling = Newtonsoft.Json.TypeNameHandling.Objects;
        }
    }
}
