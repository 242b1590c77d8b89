/*
 * Rule action with no data of its own, tagged with the delete discriminator.
 */
using WelroMex.Util.Serialization.Json;

namespace WelroMex.API.Administration.SMTP.Models.Actions
{
	[Discriminator(TypeId)]
	public class DeleteAction : Action
	{
		public const string TypeId = "delete";

		public override string Type => TypeId;
	}
}
