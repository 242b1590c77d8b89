namespace WelroMex.Pages
{
    /// <summary>
    /// An application page. There is no application wide concept of a 'page'. Does not replace / relate to IAppPage
    /// </summary>
    internal interface IPage
    {
        /// <summary>
        /// Unique page ID number
        /// </summary>
        string Id { get; }

        /// <summary>
        /// Unique page Name
        /// </summary>
        string Name { get; }
    }
}
