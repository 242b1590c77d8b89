namespace WelroMex.Injection
{
    /// <inheritdoc />
    /// <summary>
    /// A user manager interface that uses Windows active directory.
    /// </summary>
    // ReSharper disable once UnusedTypeParameter
    public interface IADUserManager
    {
    }
}
