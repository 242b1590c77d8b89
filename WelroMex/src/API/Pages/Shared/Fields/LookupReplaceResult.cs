/*
 * Holds a query string and a list of named parameter values; the constructor starts the list empty
 * so callers can add parameters without a null check.
 */
using System.Collections.Generic;

namespace WelroMex.API.Pages.Shared.Fields
{
    public class LookupReplaceResult
    {
        public string Query { get; set; }

        public List<LookupParameter> Parameters { get; set; }

        public LookupReplaceResult()
        {
            Parameters = new List<LookupParameter>();
        }

        public class LookupParameter
        {
            public string Name { get; set; }
            public string Value { get; set; }
        }
    }
}
