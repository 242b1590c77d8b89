/*
 * Upload limits held as a nullable length and count plus a type string, where null means the value
 * was not set.
 */
namespace WelroMex.MVC.Pages.Upload.Models
{
    public class UploadRestrictionsModel
    {
        public long? Length { get; set; }
        public string Type { get; set; }
        public int? Count { get; set; }
    }
}
