namespace WelroMex.Injection
{
    /// <summary>
    /// Provides a user manager implementation that uses the settings.
    /// </summary>
    internal class LocalUserManager : ILocalUserManager
    {

    }
}
