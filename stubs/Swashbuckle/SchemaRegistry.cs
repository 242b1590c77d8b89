// Stand-in for Swashbuckle.Core (see Model.cs): JSON schemas of CLR types, following the JSON formatter's
// contract resolver for property names.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Serialization;

namespace Swashbuckle.Swagger
{
    public class SchemaRegistry
    {
        private readonly IContractResolver _contractResolver;
        private readonly bool _fullTypeNames;
        private readonly IReadOnlyList<ISchemaFilter> _schemaFilters;
        private readonly Dictionary<string, Type> _registered = new Dictionary<string, Type>();

        public SchemaRegistry(IContractResolver contractResolver, bool fullTypeNames, IReadOnlyList<ISchemaFilter> schemaFilters)
        {
            _contractResolver = contractResolver;
            _fullTypeNames = fullTypeNames;
            _schemaFilters = schemaFilters;
        }

        public IDictionary<string, Schema> Definitions { get; } = new SortedDictionary<string, Schema>();

        /// <summary>
        /// The inline schema of a simple type, else a reference to the definition of the type, made on first use.
        /// </summary>
        public Schema GetOrRegister(Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            var simple = simpleSchema(type);
            if (simple != null)
                return simple;

            var dictionary = type.GetInterfaces().Concat(new[] { type })
                .FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IDictionary<,>));
            if (dictionary != null)
                return new Schema { type = "object", additionalProperties = GetOrRegister(dictionary.GetGenericArguments()[1]) };

            if (type != typeof(string) && typeof(IEnumerable).IsAssignableFrom(type))
            {
                var element = type.IsArray ? type.GetElementType()
                    : type.GetInterfaces().Concat(new[] { type }).FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>))?.GetGenericArguments()[0];
                return new Schema { type = "array", items = element == null ? new Schema { type = "object" } : GetOrRegister(element) };
            }

            if (type == typeof(object))
                return new Schema { type = "object" };

            var id = type.FriendlyId(_fullTypeNames);
            // Two types with the same id share the first one's definition here, whereas
            // Swashbuckle.Core throws on conflicting schemaIds and points to
            // UseFullTypeNameInSchemaIds.
            if (!_registered.ContainsKey(id))
            {
                _registered[id] = type;
                Definitions[id] = new Schema { type = "object" };
                var schema = objectSchema(type);
                Definitions[id] = schema;
                foreach (var filter in _schemaFilters)
                    filter.Apply(schema, this, type);
            }

            return new Schema { @ref = "#/definitions/" + id };
        }

        private Schema objectSchema(Type type)
        {
            // No required list is made, whereas Swashbuckle.Core lists the properties marked with
            // RequiredAttribute or a JsonProperty Required setting.
            var schema = new Schema { type = "object", properties = new SortedDictionary<string, Schema>() };
            if (_contractResolver.ResolveContract(type) is JsonObjectContract contract)
                foreach (var property in contract.Properties.Where(p => !p.Ignored && p.Readable))
                    schema.properties[property.PropertyName] = GetOrRegister(property.PropertyType);
            return schema;
        }

        private static Schema simpleSchema(Type type)
        {
            // Enums are always strings of their names here, whereas Swashbuckle.Core gives
            // integers with their values unless DescribeAllEnumsAsStrings is set or a
            // StringEnumConverter applies.
            if (type.IsEnum)
                return new Schema { type = "string", @enum = Enum.GetNames(type).Cast<object>().ToList() };
            if (type == typeof(string) || type == typeof(char) || type == typeof(Uri)) return new Schema { type = "string" };
            if (type == typeof(Guid)) return new Schema { type = "string", format = "uuid" };
            if (type == typeof(DateTime) || type == typeof(DateTimeOffset)) return new Schema { type = "string", format = "date-time" };
            if (type == typeof(TimeSpan)) return new Schema { type = "string" };
            if (type == typeof(bool)) return new Schema { type = "boolean" };
            if (type == typeof(byte[])) return new Schema { type = "string", format = "byte" };
            if (type == typeof(int) || type == typeof(short) || type == typeof(byte) || type == typeof(uint) || type == typeof(ushort) || type == typeof(sbyte))
                return new Schema { type = "integer", format = "int32" };
            if (type == typeof(long) || type == typeof(ulong)) return new Schema { type = "integer", format = "int64" };
            if (type == typeof(float)) return new Schema { type = "number", format = "float" };
            if (type == typeof(double) || type == typeof(decimal)) return new Schema { type = "number", format = "double" };
            return null;
        }
    }
}
