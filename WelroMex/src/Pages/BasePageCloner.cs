/*
 * Makes an independent copy of an admin page by round-tripping it through XML in memory. The clone
 * gets a fresh Id, a " (cloned)" name suffix and starts disabled. One shared serializer is built
 * once and reused by every call.
 */
using System;
using System.IO;
using System.Web;
using System.Xml.Serialization;
using PriraTor.WebApps.Administration.Infrastructure.Models.Pages;
using PriraTor.WebApps.Administration.Infrastructure.Models.Pages.BarcodeCoversheet;
using PriraTor.WebApps.Administration.Infrastructure.Models.Pages.CustomBarcode;
using PriraTor.WebApps.Administration.Infrastructure.Models.Pages.Forms;
using PriraTor.WebApps.Administration.Infrastructure.Models.Pages.Monitoring;
using PriraTor.WebApps.Administration.Infrastructure.Models.Pages.QuickLinks;
using PriraTor.WebApps.Administration.Infrastructure.Models.Pages.Upload;
using PriraTor.WebApps.Administration.Infrastructure.Models.Pages.WebScanner;

namespace WelroMex.Pages
{
	public class BasePageCloner : IPageCloner<IAppPage>
	{
		public IAppPage Clone(IAppPage page)
		{
			using (MemoryStream mem = new MemoryStream())
			{
				Serializer.Serialize(mem, (AppPage)page);
				// Serialize leaves the stream at its end, so it must be rewound or Deserialize
				// would find no data to read.
				mem.Position = 0;
				AppPage newPage = (AppPage)Serializer.Deserialize(mem);
				newPage.Id = Guid.NewGuid().ToString();
				// For example, a page named "Intake" becomes "Intake (cloned)".
				newPage.Name = $"{newPage.Name} (cloned)";
				newPage.Enabled = false;

				return newPage;
			}
		}

		/// <summary>
		/// The extra types let the serializer write and read these AppPage subclasses. A page of
		/// any other subclass cannot be cloned here.
		/// </summary>
		private static readonly XmlSerializer Serializer =
			new XmlSerializer(typeof(AppPage), new[]
			{
				typeof(BCGPage), typeof(FUAPage), typeof(RIAPage),
				typeof(CBGPage), typeof(MTFPage), typeof(DFAPage), typeof(QLAPage), typeof(WSAPage)
			});
	}
}
