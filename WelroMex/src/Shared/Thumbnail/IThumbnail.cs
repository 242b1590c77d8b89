namespace WelroMex.Shared.Thumbnail
{
    /// <summary>
    /// What a client shows for a file: its preview, a static image or the icon of its MIME type.
    /// </summary>
    interface IThumbnail
    {
    }
}
