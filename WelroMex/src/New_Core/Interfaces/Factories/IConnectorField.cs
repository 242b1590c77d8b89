/*
 * Internal contract for a connector-bound field, holding its connector source name and saved
 * settings.
 */
using WelroMex.Models;
using PriraTor.WebApps.Administration.Fields;
using PriraTor.WebApps.Administration.Fields.Integration;


namespace WelroMex.New_Core.Interfaces.Factories
{
    internal interface IConnectorField
    {
        string ConnectorSource { get; set; }
        SavedSetting[] Settings { get; set; }
    }
}
