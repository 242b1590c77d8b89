/*
 * Configures Swashbuckle to publish one v1 Swagger document for the Web API. The document has an
 * Authorization header API key, XML doc comments from the build output, custom operation filters,
 * and a document-and-schema filter pair per polymorphic base model. HideInDocsFilter then strips
 * the paths of controllers or actions marked with HideInDocsAttribute.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Description;
using Swashbuckle.Application;
using WelroMex.WebAPI.Swagger.Filters;
using Swashbuckle.Swagger;
using System.Reflection;
using System.Xml.Linq;
using System.Web.Hosting;
using WelroMex.API.Administration.Shared.Fields.Models;
using WelroMex.API.Administration.SMTP.Models;
using WelroMex.API.Pages.Shared.Fields.Configuration.Models;
using WelroMex.API.Pages.Shared.Fields.Configuration.Models.Custom;
using WelroMex.API.Pages.Shared.Fields.Models;

namespace WelroMex
{
    public class SwaggerConfig
    {
        public static void Register()
        {
            var thisAssembly = typeof(SwaggerConfig).Assembly;

            GlobalConfiguration.Configuration
                .EnableSwagger(c =>
                    {
                        c.SingleApiVersion("v1", "WelroMex");

                        // Full type names keep schema ids distinct when models in different
                        // namespaces share a class name.
                        c.UseFullTypeNameInSchemaIds();

                        c.ApiKey("Key")
                        .Description("API Key Authentication")
                        .Name("Authorization")
                        .In("header");

                        c.IncludeXmlComments(GetXmlDocPath());

                        c.DocumentFilter<HideInDocsFilter>();

                        c.OperationFilter<UpdateFileResponseTypeFilter>();

                        c.OperationFilter<MultiPartFilter>();

                        // Each call registers one document filter and one schema filter closed
                        // over the given base type, so another polymorphic base needs only one
                        // more call.
                        addPolymorphismFilters<FieldConfigurationBase>(c);

                        addPolymorphismFilters<CustomFieldDisplayConfigurationBase>(c);

                        addPolymorphismFilters<MetadataDefinition>(c);

                        addPolymorphismFilters<Field>(c);

                        addPolymorphismFilters<WelroMex.API.Administration.SMTP.Models.Action>(c);
                    })
                    .EnableSwaggerUi(c => { c.EnableApiKeySupport("Authorization", "header"); });
        }

        private static void addPolymorphismFilters<TModel>(SwaggerDocsConfig c)
        {
            c.DocumentFilter<PolymorphismDocumentFilter<TModel>>();
            c.SchemaFilter<PolymorphismSchemaFilter<TModel>>();
        }

        public static string GetXmlDocPath()
        {
            // Maps the XML documentation file in the site's bin folder to the physical path passed
            // to IncludeXmlComments.
            return HostingEnvironment.MapPath("~/bin/WelroMex.xml");
        }

        [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
        public class HideInDocsAttribute : Attribute
        {
        }

        public class HideInDocsFilter : IDocumentFilter
        {
            public void Apply(SwaggerDocument swaggerDoc, SchemaRegistry schemaRegistry, IApiExplorer apiExplorer)
            {
                foreach (var apiDescription in apiExplorer.ApiDescriptions)
                {
                    if (apiDescription.ActionDescriptor.ControllerDescriptor.GetCustomAttributes<HideInDocsAttribute>().Any() ||
                        apiDescription.ActionDescriptor.GetCustomAttributes<HideInDocsAttribute>().Any())
                    {
                        // Swagger path keys start with a slash and have no trailing one, so a
                        // template like api/items/ becomes /api/items before the lookup.
                        var route = "/" + apiDescription.Route.RouteTemplate.TrimEnd('/');
                        // Removing by path drops the whole path entry, so every HTTP method on
                        // that route template leaves the document.
                        swaggerDoc.paths.Remove(route);
                    }
                }
            }
        }
    }

}
