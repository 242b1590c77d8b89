namespace WelroMex.New_Business.Services
{
    /// <summary>
    /// Store of the integration upload tasks.
    /// </summary>
    public interface IUploadRepository
    {
    }
}
