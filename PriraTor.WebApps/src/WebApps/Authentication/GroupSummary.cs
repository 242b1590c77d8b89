namespace PriraTor.WebApps.Authentication
{
    /// <summary>
    /// A group (role) as a provider lists it.
    /// </summary>
    public class GroupSummary
    {
        public string Name { get; set; }

        public string ServiceType { get; set; }
    }
}
