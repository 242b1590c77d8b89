using PriraTor.WebApps.Administration.Infrastructure.Models.Pages;
using Serilog;

namespace WelroMex.Pages
{
	/// <summary>
	/// "Entrypoint" into the the different Page cloner services. This determines what the supplied <see cref="IAppPage"/> is, and resolves the a <see cref="IPageCloner"/> that can clone at top.
	/// </summary>
	/// <remarks>If no cloner has been implemented for a <see cref="IAppPage"/>, then the BasePageCloner will be resolved/returned</remarks>
	internal class ResolvingPageCloner : IPageCloner
	{
		private readonly ILogger _logger = Log.ForContext<ResolvingPageCloner>();

		public IAppPage Clone(IAppPage page)
		{
			// A fresh cloner is built on every call, so cloners hold no state between calls.
			var cloner = resolveCloner(page);
			if (cloner == null)
			{
				_logger.Warning("Could not find cloner for type {pageType}", page.GetType());
				return null;
			}

			return cloner.Clone(page);
		}


		/// <summary>
		/// Only RIAPage has a dedicated cloner, and every other type falls back to BasePageCloner,
		/// so the null branch in Clone is never taken here.
		/// </summary>
		private IPageCloner<IAppPage> resolveCloner(IAppPage page)
		{
			switch (page)
			{
				case RIAPage ria:
					return new IndexingPageCloner();
			}

			return new BasePageCloner();
		}
	}
}
