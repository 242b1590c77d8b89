/*
 * Page processor service whose constructor receives a sequence of page processor modules.
 */
using System.Collections.Generic;
using WelroMex.Models.Settings.AppPages;

namespace WelroMex.Controllers
{
	public partial class PageProcesor : IPageProcessorService
	{
		public PageProcesor(IEnumerable<PageProcessorModule> modules)
		{
			
		}
	}
}
