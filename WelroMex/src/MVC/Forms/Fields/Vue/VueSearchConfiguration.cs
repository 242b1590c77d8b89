/*
 * Copies a search section's display options into the shape the client expects, including its
 * default constraints.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using PriraTor.WebApps.Administration.Fields.Integration;

namespace WelroMex.MVC.Forms.Fields.Vue
{
	[DataContract]
	internal class VueSearchConfiguration
	{
		public VueSearchConfiguration(SearchSettings search)
		{
			DefaultShown = search.Display?.DefaultShown;
			RestrictShown = search.Display?.RestrictShown;
			// When display settings are missing, both flags become false and the shown-column
			// lists stay null.
			EmptySearch = search.Display?.EmptySearch ?? false;
			TriggerOnOpen = search.Display?.TriggerOnOpen ?? false;
			DefaultConstraints = getDefaultConstraints(search.Display?.DefaultConstraints);
		}

		/// <summary>
		/// A missing or disabled constraint set yields an empty VueDefaultConstraints rather than
		/// null. Otherwise each constraint becomes a condition, with its placeholder used as the
		/// condition's value.
		/// </summary>
		private VueDefaultConstraints getDefaultConstraints(DefaultConstraints constraints)
		{
			if (constraints == null) return new VueDefaultConstraints();
			if (!constraints.Enabled) return new VueDefaultConstraints();

			return new VueDefaultConstraints()
			{
				Type = constraints.Type,
				Conditions = constraints.Constraints.Select(c => new VueDefaultConstraint()
				{
					Property = c.Property,
					Operator = c.Operator,
					Value = c.Placeholder
				}).ToArray()
			};
		}

		[DataMember(Name = "defaultShown")]
		public string[] DefaultShown { get; set; }

		[DataMember(Name = "restrictShown")]
		public string[] RestrictShown { get; set; }

		[DataMember(Name = "emptySearch")]
		public bool EmptySearch { get; set; }

		[DataMember(Name = "triggerOnOpen")]
		public bool TriggerOnOpen { get; set; }

		[DataMember(Name = "defaultConstraints")]
		public VueDefaultConstraints DefaultConstraints { get; set; }
	}
}
