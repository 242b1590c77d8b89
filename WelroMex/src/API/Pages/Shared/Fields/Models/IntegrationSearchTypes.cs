/*
 * Data-contract wrapper around the available search types, serialized as "types"; the constructor
 * stores the given sequence without copying it.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using PriraTor.IntegrationServices.Client;


namespace WelroMex.API.Pages.Shared.Fields.Models
{
	[DataContract]
	public class IntegrationSearchTypes
	{
		public IntegrationSearchTypes(IEnumerable<SearchType> results)
		{
			SearchTypes = results;
		}

		[DataMember(Name = "types")]
		public IEnumerable<SearchType> SearchTypes { get; private set; }
	}
}
