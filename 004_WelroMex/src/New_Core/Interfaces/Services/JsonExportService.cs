using WelroMex.New_Core.Types.Configuration;
using Newtonsoft.Json;
using System.IO;

namespace WelroMex.New_Core.Interfaces.Services
{
    public class JsonExportService : IExportService
    {
        public void ExportToStream(Stream writeTo, ExportBundle bundle)
        {
            var serializer = new JsonSerializer() { TypeNameHandling = TypeNameHandling.All };
            using (var stream = new MemoryStream())
            using (var writer = new StreamWriter(stream))
            using (var jsonWriter = new JsonTextWriter(writer))
            {
                serializer.Serialize(jsonWriter, bundle, typeof(ExportBundle));
                jsonWriter.Flush();
                writer.Flush();

                stream.Seek(0, SeekOrigin.Begin);
                stream.CopyTo(writeTo);
            }
        }

        public ExportBundle ImportFromStream(Stream readFrom)
        {
            var serializer = new JsonSerializer() { TypeNameHandling = TypeNameHandling.All };
            using (var reader = new StreamReader(readFrom))
            using (var jsonReader = new JsonTextReader(reader))
            {
                return serializer.Deserialize<ExportBundle>(jsonReader);
            }
        }

        public string ExportExtension => "ewx";
    }

}
