/*
 * Data shapes for browsing an outside system's tree through a connector. A node request returns
 * one node, and a children request returns that node's children plus the properties to show for
 * them. They travel as JSON with the client's serializer settings, so names are camel case and
 * null members are left out when a request is written.
 */
using System.Collections.Generic;

namespace PriraTor.IntegrationServices.Client
{
    public class GetNodeRequest : ConnectorRequest
    {
        public IEnumerable<SettingValue> BrowseSettings { get; set; }

        /// <summary>
        /// Null asks for the root node.
        /// </summary>
        public string NodeId { get; set; }
    }

    public class GetNodeResponse : ConnectorResponse<ResponseStatusCode>
    {
        public BrowseNode Node { get; set; }
    }

    public class GetNodeChildrenRequest : ConnectorRequest
    {
        public IEnumerable<SettingValue> BrowseSettings { get; set; }

        public string NodeId { get; set; }
    }

    public class GetNodeChildrenResponse : ConnectorResponse<ResponseStatusCode>
    {
        public IEnumerable<NodeProperty> DisplayProperties { get; set; }

        public IEnumerable<BrowseNode> Children { get; set; }
    }

    /// <summary>
    /// A container or record of the outside system.
    /// </summary>
    public class BrowseNode
    {
        /// <summary>
        /// Node ids are strings from the outside system; a child's Id is what a later children
        /// request sends as NodeId.
        /// </summary>
        public string Id { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Nullable, so null means the service sent no value, which is not the same as false.
        /// </summary>
        public bool? CanSelect { get; set; }

        public bool? IsContainer { get; set; }

        public bool? HasChildren { get; set; }

        public string ParentId { get; set; }

        public string ParentName { get; set; }

        /// <summary>
        /// Values are strings whatever the property's NodePropertyType says.
        /// </summary>
        public IDictionary<string, string> Properties { get; set; }
    }

    /// <summary>
    /// A property of the nodes that can be shown.
    /// </summary>
    public class NodeProperty
    {
        public string Id { get; set; }

        public string DisplayName { get; set; }

        public NodePropertyType? Type { get; set; }
    }

    /// <summary>
    /// The client's StringEnumConverter writes and reads these members by name, so renaming one
    /// changes the JSON.
    /// </summary>
    public enum NodePropertyType
    {
        String,
        Number,
        Date,
        Boolean
    }
}
