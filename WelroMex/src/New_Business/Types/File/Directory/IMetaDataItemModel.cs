/*
 * Groups a file-name contract and an id-and-name item contract with an internal three-state upload
 * history status.
 */
namespace WelroMex.New_Business.Types.File.Directory
{
    public interface IFileInfo
    {
        string FileName { get; }
    }

    public interface IMetaDataItemModel 
    {
        string Id { get; }
        string Name { get; }

    }
    internal enum UploadHistoryStatus
    {
        Success,
        Failed,
        Unknown,
    }
}
