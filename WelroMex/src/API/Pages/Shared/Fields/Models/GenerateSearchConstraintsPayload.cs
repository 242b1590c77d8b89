/*
 * Request body holding page field values, which the data contract serialises under the name
 * relatedFields.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace WelroMex.API.Pages.Shared.Fields.Models {
    [DataContract]
    public class GenerateSearchConstraintsPayload {
        [DataMember(Name = "relatedFields")]
        public Dictionary<string, string> Fields { get; set; }
    }
}
