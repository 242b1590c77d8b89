/*
 * Reads output configuration JSON by loading it as a token, taking its type property and
 * deserializing it into the matching concrete model; writing hands the value straight back to the
 * serializer.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WelroMex.API.Administration.Shared.Output.Models;

namespace WelroMex.API.Administration.Shared.Output
{
	public class OutputConfigurationConverter : JsonConverter<OutputConfigurationModel>
	{
		public override void WriteJson(JsonWriter writer, OutputConfigurationModel value, JsonSerializer serializer)
		{
			serializer.Serialize(writer, value);
		}

		public override OutputConfigurationModel ReadJson(JsonReader reader, Type objectType, OutputConfigurationModel existingValue, bool hasExistingValue, JsonSerializer serializer)
		{
			var jOutput = JToken.Load(reader);

			// A missing type property makes the indexer return null, so this line throws.
			var type = jOutput["type"].ToString();

			switch (type)
			{
				case DirectoryOutputConfigurationModel.TypeId:
					return jOutput.ToObject<DirectoryOutputConfigurationModel>();
                case IndexingOutputConfigurationModel.TypeId:
                    return jOutput.ToObject<IndexingOutputConfigurationModel>();
                case IntegrationOutputConfigurationModel.TypeId:
					return jOutput.ToObject<IntegrationOutputConfigurationModel>();
				case PriraTorOutputConfigurationModel.TypeId:
					return jOutput.ToObject<PriraTorOutputConfigurationModel>();
			}

			// A type string that matches none of the four cases, for example email, yields null.
			return null;
		}
	}
}
