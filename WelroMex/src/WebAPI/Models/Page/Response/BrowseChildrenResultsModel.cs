/*
 * Result of browsing one node: the node itself, the properties to display and its child nodes,
 * with setters limited to this assembly.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using PriraTor.IntegrationServices.Client;
namespace WelroMex.WebAPI.Models.Page.Response
{
    [DataContract]
    public class BrowseChildrenResultsModel
    {
        [DataMember(Name = "node")]
        public BrowseNode Node { get; internal set; }

        [DataMember(Name = "properties")]
        public IEnumerable<NodeProperty> Properties { get; internal set; }

        [DataMember(Name = "children")]
        public IEnumerable<BrowseNode> Children { get; internal set; }
    }

    /// <summary>
    /// RowValues is not a data contract. Its list is created in the constructor and cannot be
    /// replaced, only filled.
    /// </summary>
    public class RowValues {
        public List<string> values { get; private set; }

        public RowValues()
        {
            this.values = new List<string>();
        }
    }
}
