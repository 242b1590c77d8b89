/*
 * Pairs an item with its processing run for a status response.
 */
namespace WelroMex.API.Pages.Indexing.Models
{
    public class ItemProcessorStatusModel
    {
        public ItemSummary Item { get; set; }
        public ItemProcessor Processor { get; set; }
    }
}
