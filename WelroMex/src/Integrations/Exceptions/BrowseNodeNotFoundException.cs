/*
 * Exception with a fixed message plus the error strings it was given; DeserialisedErrors has a
 * public setter, so it can be replaced after construction.
 */
using System.Collections.Generic;

namespace WelroMex.Integrations.Exceptions
{
    class BrowseNodeNotFoundException : IntegrationsClientException
    {
        public IEnumerable<string> DeserialisedErrors { get; set; }

        public BrowseNodeNotFoundException(IEnumerable<string> deserialisedErrors) : base("Could not find node to browse.")
        {
            DeserialisedErrors = deserialisedErrors;
        }
    }
}
