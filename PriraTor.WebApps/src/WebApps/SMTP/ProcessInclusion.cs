namespace PriraTor.WebApps.SMTP
{
    /// <summary>
    /// Which statuses a processing run takes up. A null inclusion means pending messages only.
    /// </summary>
    public class ProcessInclusion
    {
        public bool Pending { get; set; }

        public bool Held { get; set; }

        public bool Failed { get; set; }
    }
}
