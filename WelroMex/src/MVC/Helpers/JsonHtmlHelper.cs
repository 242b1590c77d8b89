/*
 * Renders an object as compact camelCase JSON, then HTML-encodes it for embedding in markup.
 */
using System.Web;
using System.Web.Mvc;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace WelroMex.MVC.Helpers
{
    public static class JsonHtmlHelper
    {
        /// <summary>
        /// Shared default settings with no indentation, and property names changed to camelCase.
        /// </summary>
        private static readonly JsonSerializerSettings _defaultSettings = new JsonSerializerSettings
        {
            Formatting = Formatting.None,
            ContractResolver = new CamelCasePropertyNamesContractResolver()
        };
        public static HtmlString SimpleJson(this HtmlHelper helper, object obj, JsonSerializerSettings settings = null)
        {
            // A caller's settings replace the defaults entirely. HtmlString stops Razor from
            // encoding the already encoded text a second time.
            return new HtmlString(helper.Encode(JsonConvert.SerializeObject(obj, settings ?? _defaultSettings)));
        }
    }
}
