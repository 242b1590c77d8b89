/*
 * Lookup response body that returns the matched values as an array of IntegrationLookupValue
 * items.
 */
using System.Web;
using AutoMapper;
using PriraTor.IntegrationServices.Client;
using PriraTor.WebApps.Metadata.Values;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using LookupValue = PriraTor.IntegrationServices.Client.LookupValue;

namespace WelroMex.API.Pages.Shared.Fields.Models
{
    public class IntegrationLookupResponse
    {
        public IntegrationLookupValue[] Values { get; set; }
    }
}
