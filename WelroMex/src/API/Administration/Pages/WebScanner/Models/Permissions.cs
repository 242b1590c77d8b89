/*
 * Holds the user and role permission entries for a web scanner page.
 */
namespace WelroMex.API.Administration.Pages.WebScanner.Models
{
    using System;
    using WelroMex.API.Administration.Shared.Permissions.Models;

    public class Permissions
    {
        /// <summary>
        /// Starts as an empty array, so a newly created instance has no null Users.
        /// </summary>
        public Permission[] Users { get; set; } = Array.Empty<Permission>();
    }
}
