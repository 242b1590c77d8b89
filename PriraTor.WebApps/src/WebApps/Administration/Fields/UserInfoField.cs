namespace PriraTor.WebApps.Administration.Fields
{
    /// <summary>
    /// Filled from the signed-in user; InfoType names the detail ("username", ...).
    /// </summary>
    public class UserInfoField : Field
    {
        public bool Hidden { get; set; }

        public string InfoType { get; set; } = "username";
    }
}
