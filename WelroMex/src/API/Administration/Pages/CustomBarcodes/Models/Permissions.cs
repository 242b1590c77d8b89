/*
 * User permission list for a custom barcodes page; it defaults to an empty array, not null.
 */
using System;
using WelroMex.API.Administration.Shared.Permissions.Models;
using Newtonsoft.Json;

namespace WelroMex.API.Administration.Pages.CustomBarcodes.Models
{
    public class Permissions
    {
        public Permission[] Users { get; set; } = Array.Empty<Permission>();
    }
}
