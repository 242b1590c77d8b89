/*
 * One driver setting of ScannerSettingsModel, made of an Id and a JToken Value that can hold any
 * JSON value.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json.Linq;

namespace WelroMex.Controllers
{
    [DataContract]
    public class ScannerSettingModel
    {
        [DataMember]
        public string Id { get; set; }
        [DataMember]
        public JToken Value { get; set; }
    }
}
