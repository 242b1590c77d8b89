/*
 * Turns JSON objects into subclasses of T chosen by a discriminator value. A concrete converter
 * registers each subclass with AddMap, either giving the value or reading it from the class's
 * DiscriminatorAttribute. ReadJson then loads the whole object, looks the value up in that map,
 * creates the mapped type and fills it from the same JSON. Until some map is registered, every
 * non-null read throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WelroMex.Util.Serialization.Json
{
    /// <summary>
    /// Names the discriminator value of a class read by a <see cref="DiscriminatorConverter{T}"/>.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class DiscriminatorAttribute : Attribute
    {
        public DiscriminatorAttribute(string id)
        {
            Id = id;
        }

        public string Id { get; }
    }

    /// <summary>
    /// Reads JSON objects into the subclass of T that their discriminator property names (by default
    /// "type"); a discriminator with no mapping cannot be read. Writing is left to the serializer.
    /// </summary>
    public abstract class DiscriminatorConverter<T> : JsonConverter
    {
        private readonly string _property;
        /// <summary>
        /// Keys compare ignoring case, so a map for "Image" also matches "image"; a second AddMap
        /// with the same value replaces the earlier type.
        /// </summary>
        private readonly Dictionary<string, Type> _types = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);

        protected DiscriminatorConverter(string discriminatorProperty)
        {
            _property = discriminatorProperty ?? "type";
        }

        protected void AddMap<TType>() where TType : T
        {
            // Throws when TType lacks the attribute, so the omission shows when the map is built
            // rather than when JSON is read.
            AddMap<TType>(typeof(TType).GetCustomAttribute<DiscriminatorAttribute>()?.Id
                          ?? throw new InvalidOperationException($"{typeof(TType)} has no Discriminator attribute"));
        }

        protected void AddMap<TType>(string discriminator) where TType : T
        {
            _types[discriminator] = typeof(TType);
        }

        public override bool CanWrite => false;

        public override bool CanConvert(Type objectType) => typeof(T).IsAssignableFrom(objectType);

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
                return null;

            var json = JObject.Load(reader);
            // The property name is matched ignoring case too: with "type", {"Type":"image"} yields
            // "image". A non-string value yields its ToString text.
            var discriminator = json.Properties().FirstOrDefault(p => string.Equals(p.Name, _property, StringComparison.OrdinalIgnoreCase))?.Value.ToString();
            if (discriminator == null || !_types.TryGetValue(discriminator, out var type))
                throw new JsonSerializationException($"No {typeof(T).Name} is known for {_property} '{discriminator}'");

            // The mapped type needs a public parameterless constructor; JObject.Load consumed the
            // reader, so the properties, discriminator included, are copied from a new reader over
            // the loaded object.
            var value = Activator.CreateInstance(type);
            using (var values = json.CreateReader())
                serializer.Populate(values, value);
            return value;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
    }
}
