/*
 * Flat view of an item with its size, creation time and thumbnail. The thumbnail is raw bytes,
 * which Json.NET writes as a base64 string.
 */
using System;
using WelroMex.API.Shared.Files.Models;

namespace WelroMex.API.Pages.Indexing.Models
{
    public class ItemResult
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public long Size { get; set; }
        public DateTime Created { get; set; }
        public byte[] Thumbnail { get; set; }
    }
}
