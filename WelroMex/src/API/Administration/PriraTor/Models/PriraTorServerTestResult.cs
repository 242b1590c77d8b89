/*
 * Connection test outcome; Reason holds the failure text when IsSuccess is false.
 */
using System.Web;

namespace WelroMex.API.Administration.PriraTorServer.Models
{
    public class PriraTorServerTestResult
    {
        public bool IsSuccess { get; set; }

        public string Reason { get; set; }
    }
}
