using System;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WelroMex.API.Util
{
    [JsonConverter(typeof(UriDataConverter))]
    public class UriData
    {
        public byte[] Bytes { get; set; }
        public string ContentType { get; set; }
    }

    /// <summary>
    /// Converts UriData to and from a string of the form "data:image/png;base64,AAEC".
    /// </summary>
    public class UriDataConverter : JsonConverter
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var data = value as UriData;
            // Values other than UriData write nothing at all, not even null.
            if (data != null)
                new JValue($"data:{data.ContentType};base64,{Convert.ToBase64String(data.Bytes)}").WriteTo(writer);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var token = JToken.ReadFrom(reader);
            // Non-string tokens such as numbers or objects become null instead of raising an
            // error.
            if (token.Type != JTokenType.String)
            {
                return null;
            }
            
            var val = (token as JValue)?.Value as string;
            if (val != null)
            {
                return fromString(val);
            }
            return null;
        }

        private UriData fromString(string s)
        {
            // The pattern is not anchored, so a prefix before "data:" is ignored; the lazy type
            // group stops at the first ";base64,".
            var match = Regex.Match(s, @"data:(?<type>.+?);base64,(?<data>.+)");
            if (match.Groups["data"].Success && match.Groups["type"].Success)
            {
                return new UriData
                {
                    ContentType = match.Groups["type"].Value,
                    Bytes = Convert.FromBase64String(match.Groups["data"].Value),
                };
            }
            return null;
        }

        public override bool CanConvert(Type objectType)
        {
            // Reversed check: true for UriData and its base types, including object.
            return objectType.IsAssignableFrom(typeof(UriData));
        }   
    }
}
