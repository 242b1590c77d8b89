using System;
using System.Linq;
using WelroMex.Models.Settings.AppPages;
using WelroMex.Models.Settings.Fields;

namespace WelroMex.Controllers
{
	/// <summary>
	/// Builds one helper per page, and the helper keeps no state beyond that page.
	/// </summary>
	class MetadataHelperFactory
	{
		/// <summary>
		/// Create a metadata helper from a given selected page 
		/// </summary>
		public MetadataHelper For(IFieldedPage selectedPage) => new MetadataHelper(selectedPage);
	}

	/// <summary>
	/// Provides helpers to parse metadata from form collections given back to the page.
	/// This is used to recover what the user previously input, in order to keep tasks idempotent
	/// In an ongoing block of work.
	/// </summary>
	class MetadataHelper
	{
		private readonly IFieldedPage _selectedPage;

		/// <summary>
		/// Throws ArgumentNullException for a null page, so a constructed helper always has one.
		/// </summary>
		public MetadataHelper(IFieldedPage selectedPage)
		{
			_selectedPage = selectedPage;
			if (selectedPage == null)
				throw new ArgumentNullException(nameof(selectedPage));
		}
	}
}
