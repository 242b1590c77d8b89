using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WelroMex.API.Util
{
    /// <summary>
    /// Reads polymorphic JSON: subclasses pick the concrete type from the parsed object, and its
    /// properties are then filled by the serializer.
    /// </summary>
    public abstract class JsonCreationConverter<T> : JsonConverter
    {
        protected abstract T Create(Type objectType, JObject jObject);

        /// <summary>
        /// Read only, so writing falls back to normal serialization.
        /// </summary>
        public override bool CanWrite => false;

        public override bool CanConvert(Type objectType)
        {
            return typeof (T).IsAssignableFrom(objectType);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue,
                                        JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
            {
                return null;
            }

            // The whole object is buffered so Create can inspect it before deserialization, and it
            // is then read a second time to populate the target.
            var jObject = JObject.Load(reader);
            var target = Create(objectType, jObject);
            serializer.Populate(jObject.CreateReader(), target);
            return target;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
    }
}
