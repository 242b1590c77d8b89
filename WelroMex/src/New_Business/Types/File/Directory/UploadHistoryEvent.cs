/*
 * A shared descriptor for the upload history event, with a fixed id and display name. The private
 * constructor leaves Instance as the only object.
 */
namespace WelroMex.New_Business.Types.File.Directory
{
    internal class UploadHistoryEvent
    {
        private UploadHistoryEvent()
        {
        }
        
        public string Id => "upload";
        public string Name => "Upload";

        public static UploadHistoryEvent Instance = new UploadHistoryEvent();
    }
}
