/*
 * A name and value pair that serializes under the lowercase keys "name" and "value".
 */
using System.Runtime.Serialization;

namespace WelroMex.MVC.Forms.Fields.Vue
{
    [DataContract]
    public class SelectionValue
    {
        [DataMember(Name = "name")]
        public string Name { get; set; }
        
        [DataMember(Name = "value")]
        public string Value { get; set; }
    }
}
