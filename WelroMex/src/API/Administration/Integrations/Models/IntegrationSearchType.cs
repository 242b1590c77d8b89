/*
 * Class with no members, so an instance serializes with no properties.
 */
namespace WelroMex.API.Administration.Integrations.Models
{
    public class IntegrationSearchType
    {
    }
}
