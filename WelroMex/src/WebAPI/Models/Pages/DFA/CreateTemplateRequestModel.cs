/*
 * Request to create a template with a name and an enabled flag.
 */
namespace WelroMex.WebAPI.Models.Pages.DFA
{
    public class CreateTemplateRequestModel
    {
        public string Name { get; set; }

        public bool Enabled { get; set; }
    }
}
