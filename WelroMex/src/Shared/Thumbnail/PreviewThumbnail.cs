namespace WelroMex.Shared.Thumbnail
{
    /// <summary>
    /// A thumbnail being pitched back indicate that a file is eligible, and that the accepting client
    /// should make a call to retrive a cacheable preview from cache or backend.
    /// </summary>
    class PreviewThumbnail : IThumbnail
    {
    }
}
