namespace WelroMex.Controllers
{
    /// <summary>
    ///     Provides the necessary data back to the originator of the request to dispatch a redirect with
    /// </summary>
    public abstract class SubmitConfigurationModel
    {
        /// <summary>
        ///     The clones submit "type"
        /// </summary>
        public abstract string Type { get; }
    }
}
