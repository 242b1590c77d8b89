/*
 * MediatR request for splitting an item, which SplitDocumentRequestHandler answers with a detail
 * URL. It carries the page number to split at, the new document's name, whether to copy the source
 * file's metadata, the item id, the posted form values and an optional filter.
 */
using System;
using System.Collections.Specialized;
using System.Runtime.Remoting.Contexts;
using System.Security.Principal;
using PriraTor.WebApps.Administration.Pages;
using PriraTor.WebApps.Administration.Pages.Indexing;
using PriraTor.WebApps.FileManagement;
using PriraTor.WebApps.Indexing.Queries;
using PriraTor.WebApps.Metadata;
using PriraTor.WebApps.Metadata.Values;
using MediatR;
using Serilog;

namespace WelroMex.MVC.Pages.Indexing.Requests
{
    public class SplitDocumentRequest : IRequest<string>
    {
        public Guid ItemId { get; }
        public NameValueCollection Collection { get; }
        /// <summary>
        /// The handler passes this value unchanged as the split target's Index.
        /// </summary>
        public int PageNumber { get; set; }
        public string NewDocumentName { get; set; }
        /// <summary>
        /// When true, the handler copies metadata from the stored file record; when false, the new
        /// document gets an empty metadata collection.
        /// </summary>
        public bool CopyMetadata { get; set; }
        /// <summary>
        /// Null by default. It becomes the filter route value of the URL the handler returns.
        /// </summary>
        public string Filter { get; set; }

        public SplitDocumentRequest(int pageNumber, string newDocumentName, bool copyMetadata, Guid itemId,
            NameValueCollection formCollection, string filter = null)
        {
            PageNumber = pageNumber;
            NewDocumentName = newDocumentName;
            CopyMetadata = copyMetadata;

            ItemId = itemId;
            Collection = formCollection;
            Filter = filter;
        }
    }
}
