/*
 * Exception for a page id that was not found, keeping the id in PageId and in the message.
 */
using System;

namespace WelroMex.Pages
{
	public class AppPageNotFoundException : Exception
	{
		public AppPageNotFoundException(string pageId) : base($"Page with Id {pageId} could not be found")
		{
			this.PageId = pageId;
		}

		public string PageId { get; }

	}
}
