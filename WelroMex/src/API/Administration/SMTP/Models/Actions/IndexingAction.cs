/*
 * Rule action tagged indexing that carries a page id plus a queue type, id and name, the same four
 * strings as the indexing output model.
 */
using WelroMex.Util.Serialization.Json;

namespace WelroMex.API.Administration.SMTP.Models.Actions
{
	[Discriminator(TypeId)]
	public class IndexingAction : Action
	{
		public const string TypeId = "indexing";

		public string PageId { get; set; }
		public string QueueTypeId { get; set; }
		public string QueueId { get; set; }
		public string QueueName { get; set; }
		
		public override string Type => TypeId;
	}
}
