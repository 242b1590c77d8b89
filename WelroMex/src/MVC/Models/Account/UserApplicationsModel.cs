/*
 * Pairs an application key with the URLs for creating and deleting its token.
 */
namespace WelroMex.MVC.Models.Account
{
    public class UserApplicationsModel
    {
        public ApplicationKeyModel Key { get; set; }
        public string CreateTokenUrl { get; set; }
        public string DeleteTokenUrl { get; set; }
    }
}
