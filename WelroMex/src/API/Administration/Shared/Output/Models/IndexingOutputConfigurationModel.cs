/*
 * Output selected by the indexing type, carrying a page id and a queue type, id and name, the same
 * strings as the SMTP IndexingAction.
 */
namespace WelroMex.API.Administration.Shared.Output.Models
{
    public sealed class IndexingOutputConfigurationModel : OutputConfigurationModel
    {
        public const string TypeId = "indexing";

        public override string Type => IndexingOutputConfigurationModel.TypeId;

        public string PageId { get; set; }
        public string QueueTypeId { get; set; }
        public string QueueId { get; set; }
        public string QueueName { get; set; }
    }
}
