using WelroMex.New_Core.Types.Configuration;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.IO;
using System.Linq;

namespace WelroMex.New_Core.Interfaces.Services
{
    public class JsonExportService : IExportService
    {
        public void ExportToStream(Stream writeTo, ExportBundle bundle)
        {
            // Every object is written with its type name so that import can rebuild the concrete
            // types; ImportFromStream reads with the same setting.
            var serializer = new JsonSerializer() { TypeNameHandling = TypeNameHandling.All };
            using (var stream = new MemoryStream())
            using (var writer = new StreamWriter(stream))
            using (var jsonWriter = new JsonTextWriter(writer))
            {
                serializer.Serialize(jsonWriter, bundle, typeof(ExportBundle));
                // Both writers are flushed before the copy, innermost first, so all buffered text
                // has reached the memory stream.
                jsonWriter.Flush();
                writer.Flush();

                // Rewinds to the start, because after writing the position is at the end and
                // CopyTo would copy nothing.
                stream.Seek(0, SeekOrigin.Begin);
                stream.CopyTo(writeTo);
            }
        }

        public ExportBundle ImportFromStream(Stream readFrom)
        {
            // Type names in the input decide what gets created, so every name goes through
            // OwnTypesBinder before a type is used.
            var serializer = new JsonSerializer() { TypeNameHandling = TypeNameHandling.All, SerializationBinder = new OwnTypesBinder() };
            // Disposing the StreamReader also closes readFrom.
            using (var reader = new StreamReader(readFrom))
            using (var jsonReader = new JsonTextReader(reader))
            {
                return serializer.Deserialize<ExportBundle>(jsonReader);
            }
        }

        public string ExportExtension => "ewx";

        /// <summary>
        /// Binds a type named in JSON only where it is the site's or the platform's own, a value, string or collection type.
        /// </summary>
        internal sealed class OwnTypesBinder : DefaultSerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                var type = base.BindToType(assemblyName, typeName);
                if (!IsAllowed(type))
                    throw new JsonSerializationException($"Type '{typeName}' is not permitted.");
                return type;
            }

            private static bool IsAllowed(Type type)
            {
                // An array is judged by its element type, so Foo[] passes exactly when Foo does.
                if (type.IsArray)
                    return IsAllowed(type.GetElementType());
                // A generic type passes only if all its type arguments pass and the type itself
                // passes the tests below, so List<Foo> needs Foo to pass.
                if (type.IsGenericType && !type.GetGenericArguments().All(IsAllowed))
                    return false;
                return type.IsValueType
                    || type == typeof(string) || type == typeof(object)
                    || type.Assembly == typeof(ExportBundle).Assembly
                    || type.Assembly == typeof(JsonExportService).Assembly
                    || type.Assembly.GetName().Name.StartsWith("PriraTor.")
                    || type.Namespace == "System.Collections.Generic";
            }
        }
    }

}
