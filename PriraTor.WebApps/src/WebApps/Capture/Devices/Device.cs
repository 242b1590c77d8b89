using System;
using System.Xml.Serialization;

namespace PriraTor.WebApps.Capture.Devices
{
    /// <summary>
    /// A registered device as kept in the devices file.
    /// </summary>
    [XmlType("Device")]
    public class Device : IDevice
    {
        [XmlAttribute("Id")]
        public Guid Guid { get; set; }

        [XmlAttribute]
        public string Serial { get; set; }

        DeviceId IDevice.Id => (DeviceId) Guid;
    }
}
