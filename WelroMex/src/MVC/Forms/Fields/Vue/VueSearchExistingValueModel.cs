/*
 * Display text and stored value pair, serialized as "display" and "value" and settable only within
 * this assembly.
 */
using System.Runtime.Serialization;

namespace WelroMex.MVC.Forms.Fields.Vue
{
	[DataContract]
	internal class VueSearchExistingValueModel
	{
		[DataMember(Name = "display")]
		public string Display { get; internal set; }

		[DataMember(Name = "value")]
		public string Value { get; internal set; }
	}
}
