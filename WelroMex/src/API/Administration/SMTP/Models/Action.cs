/*
 * Abstract base for SMTP rule actions; each subclass returns its discriminator string from Type.
 */
using WelroMex.Util.Serialization.Json;

namespace WelroMex.API.Administration.SMTP.Models
{
	public abstract class Action
	{
		public abstract string Type { get; }
	}
}
