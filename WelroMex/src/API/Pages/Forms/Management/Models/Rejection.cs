/*
 * Why a form was rejected, and the user who rejected it.
 */
namespace WelroMex.API.Pages.Forms.Management.Models
{
    public class Rejection
    {
        public string Comment { get; set; }
        public string UserId { get; set; }
    }
}
