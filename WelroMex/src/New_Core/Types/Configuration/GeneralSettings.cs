namespace WelroMex.New_Core.Types.Configuration
{
    /// <summary>
    /// Plain settings holder; QueueScannerInterval is 0 and ShowRiaSearchBox false unless set.
    /// </summary>
    public class GeneralSettings
    {
        public string AdminPassword { get; set; }
        public string OtherAdminUsers { get; set; }
        public bool ShowRiaSearchBox { get; set; }
        public int QueueScannerInterval { get; set; }
    }
}
