/*
 * Forms page permissions: the user and manager arrays default to empty rather than null, plus a
 * flag requiring authentication.
 */
using System;
using WelroMex.API.Administration.Shared.Permissions.Models;

namespace WelroMex.API.Administration.Pages.Forms.Models
{
    public class Permissions
    {
        public Permission[] Users { get; set; } = Array.Empty<Permission>();
        public Permission[] Managers { get; set; } = Array.Empty<Permission>();
        public bool RequiresAuthentication { get; set; }
    }
}
