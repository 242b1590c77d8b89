namespace WelroMex.Injection
{
    /// <summary>
    /// Provides a user implementation for active directory, which includes sensitive data.
    /// </summary>
    internal class ADUserManager : IADUserManager
    {
    }
}
