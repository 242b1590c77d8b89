/*
 * One scanner instance setting, made of an Id and a JToken Value that holds any JSON value.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json.Linq;

namespace WelroMex.Controllers
{
	[DataContract]
	public class ScannerInstanceSettingModel
	{
		[DataMember]
		public string Id { get; set; }
		[DataMember]
		public JToken Value { get; set; }
	}
}
