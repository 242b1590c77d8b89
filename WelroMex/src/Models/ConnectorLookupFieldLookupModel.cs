/*
 * Holds the inputs for looking up a connector field value, with every property marked required for
 * MVC model validation.
 */
using System.ComponentModel.DataAnnotations;

namespace WelroMex.Models
{
    public class ConnectorLookupFieldLookupModel
    {
        [Required]
        public string FieldId { get; set; }

        [Required]
        public string PageName { get; set; }

        /// <summary>
        /// Required on a non-nullable bool never fails, because an absent value defaults to false.
        /// </summary>
        [Required]
        public bool Required { get; set; }

        [Required]
        public string DisplayName { get; set; }

        [Required]
        public string IntegrationInstanceId { get; set; }
    }
}
