/*
 * Serializable page settings that carry an array of scanner instances and one separate Instance.
 */
using System.Runtime.Serialization;

namespace WelroMex.Controllers
{
	[DataContract]
	public class WSAPageSettingsModel
	{
		[DataMember]
		public ScannerInstanceModel[] Instances { get; set; }
		[DataMember]
		public ScannerInstanceModel Instance { get; set; }
	}
}
