/*
 * Serializable scanner settings: an address, a type id, a description, a name and an array of
 * ScannerSettingModel driver settings.
 */
using System.Runtime.Serialization;

namespace WelroMex.Controllers
{
	[DataContract]
	public class ScannerSettingsModel
	{
		[DataMember]
		public string Address { get; set; }
		[DataMember]
		public string TypeId { get; set; }
		[DataMember]
		public string Description { get; set; }
		[DataMember]
		public string Name { get; set; }
		[DataMember]
		public ScannerSettingModel[] DriverSettings { get; set; }
	}
}
