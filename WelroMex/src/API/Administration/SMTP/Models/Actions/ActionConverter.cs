/*
 * Registers the three concrete action classes with the discriminator converter so that JSON
 * actions come back as the right subclass.
 */
using System.Runtime.CompilerServices;
using WelroMex.Util.Serialization.Json;

namespace WelroMex.API.Administration.SMTP.Models.Actions
{
	internal class ActionConverter : DiscriminatorConverter<Action>
	{
		public ActionConverter() : base(null)
		{
			AddMap<DeleteAction>();
			AddMap<RelayAction>();
			AddMap<IndexingAction>();
		}
	}
}
