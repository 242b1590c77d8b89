using WelroMex.API.Administration.Shared.Permissions.Models;

namespace WelroMex.API.Administration.Pages.Barcodes.Models
{
    /// <summary>
    /// Users and roles of a barcode page, told apart by Principal.Type. Starts as an empty array.
    /// </summary>
    public class Permissions
    {
        public Permission[] Users { get; set; } = new Permission[0];
    }
}
