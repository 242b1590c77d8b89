/*
 * Lookup request body carrying the current page field values, keyed by field.
 */
using System.Collections.Generic;

namespace WelroMex.API.Pages.Shared.Fields.Models
{
    public class IntegrationLookupRequest
    {
        public Dictionary<string, string> Fields { get; set; }
    }
}
