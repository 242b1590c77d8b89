/*
 * Application key data: id, name and barcode held as raw bytes.
 */
namespace WelroMex.MVC.Models.Account
{
    public class ApplicationKeyModel
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public byte[] Barcode { get; set; }
    }
}
