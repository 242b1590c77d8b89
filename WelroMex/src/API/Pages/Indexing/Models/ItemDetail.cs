/*
 * Carries one indexed item's id, status, time added, pre-processing and processing state, file and
 * claim.
 */
using System;
using WelroMex.API.Shared.Files.Models;

namespace WelroMex.API.Pages.Indexing.Models
{
    public class ItemDetail
    {
        public Guid Id { get; set; }
        public ItemStatus Status { get; set; }
        public DateTimeOffset Added { get; set; }

        /// <summary>
        /// Nested members start as empty instances so an unmapped detail still has non-null
        /// children; the profile's Claim mapping can still set Claim to null.
        /// </summary>
        public ItemPreProcessing PreProcessing { get; set; } = new ItemPreProcessing();
        public ItemProcessing Processing { get; set; } = new ItemProcessing();
        public FileInformation File { get; set; } = new FileInformation();
        public Claim Claim { get; set; } = new Claim();
    }
}
