/*
 * Empty model with no members, so its instances carry no data.
 */
namespace WelroMex.MVC.Models.Account
{
    public class CreateApplicationTokenResponseModel
    {
    }
}
