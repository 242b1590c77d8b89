using System;
using System.Collections.Generic;
using System.Linq;
using Swashbuckle.Swagger;

namespace WelroMex.WebAPI.Swagger.Filters
{
    /// <summary>
    /// Describes each subtype of T as T's schema (which <see cref="PolymorphismDocumentFilter{T}"/> gives a
    /// discriminator) extended with the subtype's own properties.
    /// </summary>
    public class PolymorphismSchemaFilter<T> : ISchemaFilter
    {
        public void Apply(Schema schema, SchemaRegistry schemaRegistry, Type type)
        {
            if (type == typeof(T) || !typeof(T).IsAssignableFrom(type))
                return;

            var baseSchema = schemaRegistry.GetOrRegister(typeof(T));
            var inherited = schemaRegistry.Definitions[typeof(T).FriendlyId(true)].properties?.Keys ?? Enumerable.Empty<string>();
            var own = new Schema
            {
                type = "object",
                properties = schema.properties?.Where(p => !inherited.Contains(p.Key)).ToDictionary(p => p.Key, p => p.Value)
            };

            schema.allOf = new List<Schema> { baseSchema, own };
            schema.properties = null;
            schema.type = null;
        }
    }
}
