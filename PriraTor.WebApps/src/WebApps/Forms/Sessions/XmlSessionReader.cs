/*
 * Converts between session.xml streams and SessionInfo with one XmlSerializer, which is built once
 * for the type and shared by every instance.
 */
using System.IO;
using System.Xml.Serialization;
using PriraTor.WebApps.Forms.Sessions.Serialization;

namespace PriraTor.WebApps.Forms.Sessions
{
    /// <summary>
    /// Reads and writes session.xml.
    /// </summary>
    public class XmlSessionReader
    {
        private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(SessionInfo));

        public SessionInfo Read(Stream stream) => (SessionInfo)Serializer.Deserialize(stream);

        public void Write(SessionInfo session, Stream stream) => Serializer.Serialize(stream, session);
    }
}
