/*
 * Exception for a page id that could not be resolved; the id is kept in PageId and in the message.
 */
using System;

namespace WelroMex.New_Business.Services
{
    public class AppPageNotFoundException : Exception
    {
        public AppPageNotFoundException(string pageId)
            : base("Page with Id " + pageId + " could not be found")
        {
            PageId = pageId;
        }

        public string PageId { get; }
    }
}
