/*
 * A serializable data-contract shape of one scanner instance, whose Configuration holds
 * ScannerInstanceSettingModel entries and is serialized with every other member.
 */
using System.Runtime.Serialization;

namespace WelroMex.Controllers
{
	[DataContract]
	public class ScannerInstanceModel
	{
		[DataMember]
		public string Name { get; set; }
		[DataMember]
		public string Description { get; set; }
		[DataMember]
		public string Endpoint { get; set; }
		[DataMember]
		public ScannerInstanceSettingModel[] Configuration { get; set; }
		[DataMember]
		public string Type { get; set; }
		[DataMember]
		public string Id { get; set; }
		[DataMember]
		public string TempPath { get; set; }
	}
}
