namespace WelroMex.Injection
{
    /// <inheritdoc />
    /// <summary>
    /// Provides the user storage implementation for user manager live implementation.
    /// </summary>
    // ReSharper disable once UnusedTypeParameter
    public interface ILocalUserManager
    {
    }
}
