/*
 * Converts an integration SearchResponse into client models: each result node becomes an
 * IntegrationSearchResult and each display property an IntegrationDisplayProperty. One AutoMapper
 * instance is built in a static field and shared by every instance of this class.
 */
using System.Collections.Generic;
using System.Linq;
using AutoMapper;
using PriraTor.IntegrationServices.Client;
using NodeProperty = PriraTor.IntegrationServices.Client.NodeProperty;

namespace WelroMex.API.Pages.Shared.Fields.Models
{
	public class IntegrationSearchResults
	{
		private static readonly IMapper Mapper = createMapper();

		private static IMapper createMapper()
		{
			var config = new MapperConfiguration(cfg =>
			{
				cfg.CreateMap<SearchNode, IntegrationSearchResult>()
					.ForMember(dest => dest.Properties, opt => opt.MapFrom(src =>src.Properties.ToList()));
				cfg.CreateMap<NodeProperty, IntegrationDisplayProperty>();
			});
			return config.CreateMapper();
		}

		internal IntegrationSearchResults(SearchResponse results)
		{
			// Results and display properties are mapped independently in the constructor; both are
			// read-only afterwards.
			Data = Mapper.Map<IEnumerable<IntegrationSearchResult>>(results.Results);
			DisplayProperties = Mapper.Map<IEnumerable<IntegrationDisplayProperty>>(results.DisplayProperties);
		}

		public IEnumerable<IntegrationDisplayProperty> DisplayProperties { get; private set; }

		public IEnumerable<IntegrationSearchResult> Data { get; private set; }
	}
}
