/*
 * Internal exception for a page url that is already in use, kept in PageId and in the message.
 */
using System;

namespace WelroMex.Pages
{
	internal class ConflictingPageException : Exception
	{
		public ConflictingPageException(string pageId) : base($"Page with url \"{pageId}\" already exists.")
		{
			this.PageId = pageId;
		}

		public string PageId { get; private set; }
	}
}
