/*
 * Plain data contracts for a payment provider, and for a typed set of conditions with a mode, each
 * condition being a property, an operator and a value.
 */
using System.Runtime.Serialization;

namespace WelroMex.MVC.Forms.Fields.Vue
{
    [DataContract]
    public class PaymentProvider
    {
        [DataMember(Name = "id")]
        public string Id { get; set; }
        
        /// <summary>
        /// Provider settings stay as raw JSON rather than a typed object.
        /// </summary>
        [DataMember(Name = "settings")]
        public Newtonsoft.Json.Linq.JObject Settings { get; set; }
    }

    [DataContract]
    public class VueDefaultConstraint
    {
        [DataMember(Name = "property")]
        public string Property { get; set; }
        
        [DataMember(Name = "operator")]
        public string Operator { get; set; }
        
        [DataMember(Name = "value")]
        public string Value { get; set; }
    }

    [DataContract]
    public class VueDefaultConstraints
    {
        [DataMember(Name = "type")]
        public string Type { get; set; }
        
        [DataMember(Name = "mode")]
        public string Mode { get; set; }
        
        /// <summary>
        /// Starts as an empty array, so an unset instance serializes as [] rather than null.
        /// </summary>
        [DataMember(Name = "conditions")]
        public VueDefaultConstraint[] Conditions { get; set; } = new VueDefaultConstraint[0];
    }
}
