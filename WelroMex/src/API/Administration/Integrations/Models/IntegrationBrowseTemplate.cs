/*
 * Browse template response, holding the setting list as a materialized array.
 */
using PriraTor.IntegrationServices.Client;

namespace WelroMex.API.Administration.Integrations.Models
{
    public class IntegrationBrowseTemplate
    {
        public Setting[] Template { get; set; }
    }
}
