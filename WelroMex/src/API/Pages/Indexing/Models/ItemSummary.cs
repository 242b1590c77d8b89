/*
 * Minimal reference to an item, only its id and name, embedded in other models.
 */
using System;

namespace WelroMex.API.Pages.Indexing.Models
{
    public class ItemSummary
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
    }
}
