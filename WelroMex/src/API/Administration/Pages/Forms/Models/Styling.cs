/*
 * Styling section holding a single CustomCss string.
 */
namespace WelroMex.API.Administration.Pages.Forms.Models
{
    public class Styling
    {
        public string CustomCss { get; set; }
    }
}
