/*
 * One setting as an Id and Value pair. DataContract makes serialization opt-in, and both members
 * are marked DataMember.
 */
using System.Runtime.Serialization;

namespace WelroMex.API.Administration.Integrations.Models
{
    [DataContract]
    public class IntegrationSettingModel
    {
        [DataMember]
        public string Id { get; set; }
        
        [DataMember]
        public string Value { get; set; }
    }
}
