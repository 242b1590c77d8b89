namespace WelroMex.WebAPI.Commands.Shared
{
    /// <summary>
    /// An error that an API response carries in its Errors.
    /// </summary>
    public interface IApiError
    {
    }
}
