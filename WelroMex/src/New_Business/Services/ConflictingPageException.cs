/*
 * Exception raised when a page URL is already taken; the URL is kept in PageId and quoted in the
 * message.
 */
using System;

namespace WelroMex.New_Business.Services
{
    internal class ConflictingPageException : Exception
    {
        public ConflictingPageException(string pageId)
            : base("Page with url \"" + pageId + "\" already exists.")
        {
            PageId = pageId;
        }

        public string PageId { get; private set; }
    }
}
