/*
 * Lists source item ids and an optional target id; Target may be null.
 */
using System;

namespace WelroMex.API.Pages.Indexing.Models
{
    public class MergeItemsPayload
    {
        public Guid? Target { get; set; }
        public Guid[] Sources { get; set; }
    }
}
