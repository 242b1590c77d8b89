/*
 * Stored SMTP rule with identity, name and description, an Operator over its Conditions, and one
 * Action read through ActionConverter.
 */
using System.Collections.Generic;
using WelroMex.API.Administration.SMTP.Models.Actions;
using Newtonsoft.Json;

namespace WelroMex.API.Administration.SMTP.Models
{
	public class Rule
	{
		public string Id { get; set; }

		public string Name { get; set; }

		public string Description { get; set; }

		public Operator Operator { get; set; }

		[JsonConverter(typeof(ActionConverter))]
		public Action Action { get; set; }

		/// <summary>
		/// Starts as an empty list, so a rule built without conditions enumerates nothing.
		/// </summary>
		public IEnumerable<Condition> Conditions { get; set; } = new List<Condition>();
	}
}
