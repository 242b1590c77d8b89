/*
 * Reads a SessionInfo from a stream by XML deserialization; malformed input makes Deserialize
 * throw InvalidOperationException, and the stream is left open for the caller.
 */
using System.IO;
using System.Xml.Serialization;
using PriraTor.WebApps.Forms.Sessions.Serialization;

namespace WelroMex.New_Business.Services.Metadata
{
    public class XmlMetadataReaderStrategy: IMetadataReaderStrategy
    {
        public SessionInfo GetSessionInfoModel(Stream fs)
        {
            XmlSerializer deserializer = new XmlSerializer(typeof(SessionInfo));
            return (SessionInfo)deserializer.Deserialize(fs);
        }
    }
}
