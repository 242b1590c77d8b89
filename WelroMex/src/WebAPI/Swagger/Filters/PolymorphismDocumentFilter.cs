/*
 * Marks the Swagger schema of T as polymorphic with a required string "discriminator" property,
 * and registers every type in T's assembly that derives from or implements T so that their schemas
 * appear in the document.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Http.Description;
using Swashbuckle.Swagger;

namespace WelroMex.WebAPI.Swagger.Filters
{
    public class PolymorphismDocumentFilter<T> : IDocumentFilter
    {
        public void Apply(SwaggerDocument swaggerDoc, SchemaRegistry schemaRegistry, IApiExplorer apiExplorer)
        {
            RegisterSubClasses(schemaRegistry, typeof(T));
        }

        private static void RegisterSubClasses(SchemaRegistry schemaRegistry, Type abstractType)
        {
            var schemaName = abstractType.FriendlyId(true);
            // T's schema must already be in the registry under its full friendly id; otherwise the
            // dictionary indexer throws KeyNotFoundException.
            var schema = schemaRegistry.Definitions[schemaName];

            schema.discriminator = "discriminator";
            // This replaces any required list already on the schema.
            schema.required = new List<string> { "discriminator" };

            if (!schema.properties.ContainsKey("discriminator"))
            {
                schema.properties.Add("discriminator", new Schema { type = "string" });
            }

            // Also register DTO's with Swagger schema registry
            var subclasses = abstractType.Assembly.GetTypes().Where(x => abstractType != x && abstractType.IsAssignableFrom(x));
            foreach (var item in subclasses)
            {
                schemaRegistry.GetOrRegister(item);
            }
        }
    }
}
