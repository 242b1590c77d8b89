/*
 * Upload settings for one instance and action: built-in, custom and upload setting lists plus
 * naming strings. DataContract makes serialization opt-in, so a new property needs DataMember to
 * be included.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace WelroMex.API.Administration.Integrations.Models
{
    
    [DataContract]
    public class UploadSettingsModel
    {
        [DataMember]
        public string InstanceId { get; set; }
        
        [DataMember]
        public string ActionId { get; set; }
        
        [DataMember]
        public IntegrationSettingModel[] BuiltIn { get; set; }
        
        [DataMember]
        public IntegrationSettingModel[] Custom { get; set; }
        
        [DataMember]
        public IntegrationSettingModel[] Upload { get; set; }
        
        [DataMember]
        public NamingSettingsModel Naming { get; set; }
    }
}
