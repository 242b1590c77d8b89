namespace PriraTor.WebApps.Integrations.EIS
{
    /// <summary>
    /// Outcome of a connector call, whatever response it came with; the names match the client's
    /// status codes.
    /// </summary>
    public enum IntegrationStatusCode
    {
        Success,
        Unauthorised,
        Forbidden,
        NotFound,
        Unavailable,
        Error
    }
}
