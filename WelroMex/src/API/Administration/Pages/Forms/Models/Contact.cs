/*
 * Session contact settings holding a single string value, UpdateEmailFrom.
 */
namespace WelroMex.API.Administration.Pages.Forms.Models
{
    public class Contact
    {
        public string UpdateEmailFrom { get; set; }
    }
}
