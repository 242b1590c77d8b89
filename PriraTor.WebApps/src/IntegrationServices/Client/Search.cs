/*
 * Data shapes for connector search. A types request returns the searchable kinds of record and
 * their properties. A search request sends one query of such a type with its filters, optionally
 * below a parent, and gets back result nodes plus the properties to show. They travel with the
 * client's serializer settings, so enum members go by name.
 */
using System.Collections.Generic;

namespace PriraTor.IntegrationServices.Client
{
    public class GetSearchTypesRequest : ConnectorRequest
    {
        public IEnumerable<SettingValue> SearchSettings { get; set; }
    }

    public class GetSearchTypesResponse : ConnectorResponse<ResponseStatusCode>
    {
        public IEnumerable<SearchType> SearchTypes { get; set; }
    }

    /// <summary>
    /// A kind of record that can be searched for, with the properties a search may constrain.
    /// </summary>
    public class SearchType
    {
        public string Id { get; set; }

        public string DisplayName { get; set; }

        public IEnumerable<NodeProperty> Properties { get; set; }
    }

    public class SearchRequest : ConnectorRequest
    {
        public IEnumerable<SettingValue> SearchSettings { get; set; }

        /// <summary>
        /// Limits the search to the children of this node when given.
        /// </summary>
        public string ParentId { get; set; }

        public SearchQuery SearchQuery { get; set; }
    }

    public class SearchQuery
    {
        public string TypeId { get; set; }

        /// <summary>
        /// Not nullable, so it is always written; left unset, it is And, the first member.
        /// </summary>
        public SearchQueryOperator Operator { get; set; }

        /// <summary>
        /// A null list is left out of the JSON; an empty list is written as [].
        /// </summary>
        public List<SearchFilter> Filters { get; set; }
    }

    /// <summary>
    /// How the filters of a query combine.
    /// </summary>
    public enum SearchQueryOperator
    {
        And,
        Or
    }

    public class SearchFilter
    {
        /// <summary>
        /// Names a property from the chosen SearchType's Properties by its Id.
        /// </summary>
        public string FieldId { get; set; }

        /// <summary>
        /// Also not nullable: an unset filter operator is Equal and is always sent.
        /// </summary>
        public SearchFilterOperator Operator { get; set; }

        /// <summary>
        /// Every filter value travels as a string, whatever the field's NodePropertyType.
        /// </summary>
        public string Value { get; set; }
    }

    public enum SearchFilterOperator
    {
        Equal,
        NotEqual,
        Contains,
        StartsWith,
        EndsWith,
        GreaterThan,
        LessThan
    }

    public class SearchResponse : ConnectorResponse<ResponseStatusCode>
    {
        public IEnumerable<SearchNode> Results { get; set; }

        public IEnumerable<NodeProperty> DisplayProperties { get; set; }
    }

    /// <summary>
    /// Has the same members as BrowseNode except CanSelect.
    /// </summary>
    public class SearchNode
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public bool? IsContainer { get; set; }

        public bool? HasChildren { get; set; }

        public string ParentId { get; set; }

        public string ParentName { get; set; }

        public IDictionary<string, string> Properties { get; set; }
    }
}
