/*
 * Pairs a set of item identifiers with one action payload.
 */
using System;

namespace WelroMex.API.Pages.Indexing.Models
{
    public class BulkProcessItemsRequest
    {
        public string[] Items { get; set; }
        public ActionPayload Action { get; set; }
    }
}
