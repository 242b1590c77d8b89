/*
 * Plain data holder for a folder's name, display label and location.
 */
namespace WelroMex.MVC.Administration.Pages.Monitor.Models
{
    public class Folder
    {
        public string FolderName { get; set; }
        public string DisplayName { get; set; }
        public string FolderLocation { get; set; }
    }
}
