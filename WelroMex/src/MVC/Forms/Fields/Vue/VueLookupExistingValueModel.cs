/*
 * Key/value pair serialized as "key" and "value", settable only from within this assembly.
 */
using System.Runtime.Serialization;

namespace WelroMex.MVC.Forms.Fields.Vue
{
	[DataContract]
	internal class VueLookupExistingValueModel
	{
		[DataMember(Name = "key")]
		public string Key { get; internal set; }

		[DataMember(Name = "value")]
		public string Value { get; internal set; }
	}
}
