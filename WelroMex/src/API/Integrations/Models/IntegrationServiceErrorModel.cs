/*
 * Turns an integration service error exception into a response body holding its message and its
 * deserialised error strings; FieldsController lists it as the lookup endpoint's error body.
 */
using System.Collections.Generic;

namespace WelroMex.API.Integrations.Models
{
    internal class IntegrationServiceErrorModel
    {
        public IntegrationServiceErrorModel(WelroMex.Integrations.Exceptions.IntergationsServiceErrorException error)
        {
            Errors = error.DeserialisedErrors;
            Message = error.Message;
        }

        public string Message { get; }
        public IEnumerable<string> Errors { get; }
    }
}
