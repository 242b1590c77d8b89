namespace WelroMex.Controllers
{
    /// <inheritdoc />
    /// <summary>
    ///     A <see cref="T:WelroMex.Controllers.SubmitConfigurationModel" /> which sends output to a directory
    /// </summary>
    public sealed class DirectorySubmitConfigurationModel : SubmitConfigurationModel
    {
        /// <summary>
        /// Fixed tag for this submit kind; SubmitSubFolders left null means no choice was made.
        /// </summary>
        public override string Type => "directory";

        /// <summary>
        ///     Defines if sub-folders should be submitted too
        /// </summary>
        public bool? SubmitSubFolders { get; set; }
    }
}
