using System;
using System.Net.Http;
using System.Security.Principal;
using System.Web.Http;
using AutoMapper;
using PriraTor.WebApps.Authorization;
using PriraTor.WebApps.Indexing.Queries;
using WelroMex.Models.RIA;
using MediatR;
using DetailModel = WelroMex.Models.RIA.DetailModel;

namespace WelroMex.MVC.Pages.Indexing.Requests
{
    public class ItemDetailRequest : IRequest<DetailModel>
    {
        /// <summary>
        /// Guid.Parse throws for a null or malformed id, so an invalid id fails at construction.
        /// </summary>
        public ItemDetailRequest(string itemId, IPrincipal user)
        {
            User = user;
            ItemId = Guid.Parse(itemId);
        }

        public Guid ItemId { get; }

        /// <summary>
        /// User stays settable after construction, unlike ItemId.
        /// </summary>
        public IPrincipal User { get; set; }

        /// <summary>
        /// When an item is loaded from a queue then we record that queue's ID. Otherwise, we use the items current queue ID.
        /// Loading an item from a non-queue (e.g. quick search) context will always use the item's actual queue ID.
        /// </summary>
        public Guid? SourceQueueId { get; set; }
    }
}
