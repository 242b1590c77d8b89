namespace PriraTor.WebApps.Administration.Fields
{
    /// <summary>
    /// Filled from the signed-in user.
    /// </summary>
    public class UserInfoField : Field
    {
    }
}
