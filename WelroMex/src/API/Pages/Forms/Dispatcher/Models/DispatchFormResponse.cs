/*
 * Empty result returned once every requested form has been dispatched.
 */
namespace WelroMex.API.Pages.Forms.Dispatcher.Models
{
    public class DispatchFormResponse
    {
    }
}
