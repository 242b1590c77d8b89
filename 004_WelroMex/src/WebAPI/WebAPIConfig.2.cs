using System.Web.Http;
using WelroMex.WebAPI.Filters;
using WelroMex.WebAPI.MediaTypeFormatters;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;

namespace WelroMex.WebAPI
{
    public class WebAPIConfig
    {
        /// <summary>
        /// Only attribute routes are mapped.
        /// </summary>
        public static void Register(HttpConfiguration config)
        {
            // Web API configuration and services

            // Web API routes
            config.MapHttpAttributeRoutes();

            // Enums are written as camelCase strings and property names in camelCase.
            config.Formatters.JsonFormatter.SerializerSettings.Converters.Add(new StringEnumConverter {CamelCaseText = true});
            config.Formatters.JsonFormatter.SerializerSettings.ContractResolver = new CamelCasePropertyNamesContractResolver();
            config.Formatters.Add(new RalvirixJsonFormatter());

            // These filters apply to every Web API action.
            config.Filters.Add(new ExceptionFilter());
            config.Filters.Add(new ValidationFilter());
            config.Filters.Add(new ApiVersionFilter());
        }
    }
}
