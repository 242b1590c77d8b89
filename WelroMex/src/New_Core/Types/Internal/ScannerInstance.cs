/*
 * Describes one scanner instance as XML-serializable string properties plus a settings array. The
 * temporary directory is kept only at runtime.
 */
using System.IO;
using System.Xml.Serialization;

namespace WelroMex.New_Core.Types.Internal
{
    public class ScannerInstance
    {
        public string Id { get; set; }
        public string TypeId { get; set; }
        public string Address { get; set; }
        public string Username { get; set; }
        public InstanceSetting[] Settings { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }

        /// <summary>
        /// XmlIgnore keeps the DirectoryInfo out of the XML, so after deserialization TempPath
        /// stays null until it is set again.
        /// </summary>
        [XmlIgnore]
        public DirectoryInfo TempPath { get; set; }
    }
}
