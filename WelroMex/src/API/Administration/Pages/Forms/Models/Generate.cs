/*
 * Generation setting with a single NewFormOnSubmit flag.
 */
namespace WelroMex.API.Administration.Pages.Forms.Models
{
    public class Generate
    {
        public bool NewFormOnSubmit { get; set; }
    }
}
