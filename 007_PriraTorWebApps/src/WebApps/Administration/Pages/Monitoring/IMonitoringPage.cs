namespace PriraTor.WebApps.Administration.Pages.Monitoring
{
    public interface IMonitoringPage : IPage
    {
    }
}
