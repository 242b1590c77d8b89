/*
 * Data-contract lookup request: related field values serialized as "relatedFields", plus the
 * search text.
 */
using System.Runtime.Serialization;

namespace WelroMex.API.Pages.Shared.Fields.Models
{
	[DataContract]
	public class LookupPayload
	{
		[DataMember(Name = "relatedFields")]
		public System.Collections.Generic.Dictionary<string, string> Fields { get; set; }
		[DataMember]
		public string SearchValue { get; set; }
	}
}
