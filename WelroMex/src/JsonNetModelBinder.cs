/*
 * Binds an MVC action argument by reading the whole request body as UTF-8 text and deserializing
 * it with Json.NET into the parameter's model type.
 */
using System.Web.Mvc;
using Newtonsoft.Json;
using System.IO;
using System.Text;
using System.Web;
using System.Web.Http;
using System.Web.Http.Filters;
using System.Net.Http;
using Autofac;
using Autofac.Integration.Mvc;
using Autofac.Integration.WebApi;
using PriraTor.WebApps.Administration;
using MassTransit;

internal class JsonNetModelBinder : IModelBinder
{
    public object BindModel(ControllerContext controllerContext, ModelBindingContext bindingContext)
    {
        // Rewinds the body first, because an earlier read may have left the stream at its end.
        controllerContext.HttpContext.Request.InputStream.Position = 0;
        return JsonConvert.DeserializeObject(new StreamReader(controllerContext.RequestContext.HttpContext.Request.InputStream, Encoding.UTF8).ReadToEnd(), type: bindingContext.ModelType);
    }
}
