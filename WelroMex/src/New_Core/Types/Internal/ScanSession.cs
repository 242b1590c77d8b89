using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using PriraTor.WebApps.Administration.Infrastructure.Models.Pages.WebScanner;
using WelroMex.New_Core.Interfaces.Services;

namespace WelroMex.New_Core.Types.Internal
{
    public class ScanSession
    {
        /// <summary>
        /// The session starts Pending with an empty page list. A null user leaves UserId null, but
        /// instance must not be null.
        /// </summary>
        public ScanSession(ScanUser user, ScannerInstance instance)
        {
            InstanceId = instance.Id;
            UserId = user?.Username;
            Pages = new List<ScannedPage>();
            Status = ScanSessionStatus.Pending;
        }
        /// <summary>
        /// Id, CreatedUTC, TempDirectory and DriverSession are not set here. They stay null or
        /// DateTime.MinValue until assigned.
        /// </summary>
        public string Id { get; internal set; }


        public string InstanceId { get; internal set; }


        public string UserId { get; internal set; }


        public IDriverSession DriverSession { get; internal set; }
        public bool CollectingResults { get; internal set; }
        public bool PendingResults { get; internal set; }



        public DateTime CreatedUTC { get; internal set; }
        public DirectoryInfo TempDirectory { get; internal set; }
        public IList<ScannedPage> Pages { get; internal set; }
        /// <summary>
        /// The only property that code outside this assembly can set.
        /// </summary>
        public bool Connected { get; set; }
        public ScanSessionStatus Status { get; internal set; }
        public string Error { get; internal set; }
    }



    #region Internal classes

    public class ScanUser
    {
        private ScanUser() { }

        /// <summary>
        /// The only way to create a ScanUser; identity must not be null.
        /// </summary>
        public static ScanUser From(System.Security.Principal.IIdentity identity)
        {

            return new ScanUser()
            {
                Username = identity.Name
            };
        }

        public string Username { get; private set; }
    }

    #endregion
}
