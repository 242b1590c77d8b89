/*
 * Abstract metadata node: subclasses fix Type, Id is set only inside this assembly, and
 * Discriminator defaults to the full type name.
 */
using System;
using WelroMex.API.Pages.Shared.Fields.Configuration.Models;
using WelroMex.API.Pages.Shared.Fields.Configuration.Models.Custom;

namespace WelroMex.API.Pages.Shared.Fields.Models
{
	public abstract class MetadataDefinition
	{
		public abstract string Type { get; }

		public string Id { get; internal set; }

		public virtual string Discriminator => GetType().FullName;
	}
}
