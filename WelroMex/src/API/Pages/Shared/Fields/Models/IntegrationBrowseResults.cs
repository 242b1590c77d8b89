/*
 * Turns the integration client's node responses into an API result that holds the opened node, its
 * children and the display properties used to list them. One AutoMapper configuration is built
 * when the type initialises and is shared by every call. It copies matching members and turns each
 * node's property sequence into a list.
 */
using System.Collections.Generic;
using System.Linq;
using AutoMapper;
using PriraTor.IntegrationServices.Client;

namespace WelroMex.API.Pages.Shared.Fields.Models {
	public class IntegrationBrowseResults {

		private static IMapper CreateMapper(){
			var config = new MapperConfiguration(cfg => {
				cfg.CreateMap<BrowseNode, ResponseBrowseNode>()
					.ForMember(dest => dest.Properties,
						opt => opt.MapFrom(src => src.Properties.ToList()));

				cfg.CreateMap<NodeProperty, IntegrationDisplayProperty>();
			});
			return config.CreateMapper();
		}
		/// <summary>
		/// Built once and reused, so no call creates its own mapping configuration.
		/// </summary>
		private static readonly IMapper _mapper = CreateMapper();

		/// <summary>
		/// Node comes from the details response, while the children and their display properties
		/// come from the children response. This is the only way to create an instance, because the
		/// constructor and setters are private.
		/// </summary>
		internal static IntegrationBrowseResults FromIntegrationClient(GetNodeResponse nodeDetails, GetNodeChildrenResponse nodeChildren)
		{
			return new IntegrationBrowseResults {
				Node = _mapper.Map<ResponseBrowseNode>(nodeDetails.Node),
                DisplayProperties = _mapper.Map<IEnumerable<IntegrationDisplayProperty>>(nodeChildren.DisplayProperties),
                Children = _mapper.Map<IEnumerable<ResponseBrowseNode>>(nodeChildren.Children)

            };
        }


		public ResponseBrowseNode Node { get; private set; }
		public IEnumerable<IntegrationDisplayProperty> DisplayProperties { get; private set; }
		public IEnumerable<ResponseBrowseNode> Children { get; private set; }

		private IntegrationBrowseResults(){}
	}
}
