/*
 * One log file in a listing: Size is preformatted text, and FilePath holds the bare file name.
 */
using System;

namespace WelroMex.API.Administration.Logs.Models
{
    public class LogModel
    {
        public string Name { get; set; }
        public string FilePath { get; set; }
        public string Size { get; set; }
        public DateTime LastModified { get; set; }
    }
}
