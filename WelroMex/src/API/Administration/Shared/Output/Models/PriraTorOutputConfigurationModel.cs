/*
 * Internal output model aimed at a target Guid, with an optional route given by a nullable RouteId
 * and a RouteName.
 */
using System;
using Newtonsoft.Json;

namespace WelroMex.API.Administration.Shared.Output.Models
{
	internal class PriraTorOutputConfigurationModel : OutputConfigurationModel
	{
		public const string TypeId = "prirator";

		public override string Type => PriraTorOutputConfigurationModel.TypeId;

		public Guid TargetId { get; set; }
		public Guid? RouteId { get; set; }
		public string RouteName { get; set; }
	}
}
