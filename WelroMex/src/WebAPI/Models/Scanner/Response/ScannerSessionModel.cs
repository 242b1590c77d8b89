using System;
using System.Collections.Generic;
using WelroMex.WebAPI.Actions.Scanner;

namespace WelroMex.WebAPI.Models.Scanner.Response
{
    /// <summary>
    /// A scan session as answered when it is opened; Status is the name of its session status.
    /// </summary>
    public class ScannerSessionModel
    {
        public string Id { get; internal set; }

        public DateTime CreatedUTC { get; internal set; }

        public ScannerInstanceModel Instance { get; internal set; }

        public string Status { get; internal set; }

        public IEnumerable<ScannedPageModel> Pages { get; internal set; }
    }
}
