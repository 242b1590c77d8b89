/*
 * Describes a connector search field for a page, with its qualified name, the connector's name and
 * type, and the search types it supports.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using PriraTor.IntegrationServices.Client;

namespace WelroMex.Models
{
    public class ConnectorSearchFieldSearchModel
    {
        [Required]
        public string PageName { get; set; }

        [Required]
        public string QualifiedFieldName { get; set; }

        /// <summary>
        /// The type is written out in full because the SearchType class in this namespace would
        /// otherwise take precedence over the imported one.
        /// </summary>
        [Required]
        public IEnumerable<PriraTor.IntegrationServices.Client.SearchType> SearchType { get; set; }

        [Required]
        public string ConnectorName { get; set; }

        [Required]
        public string ConnectorType { get; set; }
    }

    /// <summary>
    /// Id and Name have internal setters, so only code in this assembly can set them.
    /// </summary>
    public class SearchType
    {
        public string Name { get; internal set; }
        public string Id { get; internal set; }
    }
}
