using System.ComponentModel.DataAnnotations;

namespace WelroMex.Models.Account
{
    /// <summary>
    /// The sign-in form; ServiceErrorMessage carries the message of a sign-in provider that could
    /// not be reached.
    /// </summary>
    public class LoginViewModel
    {
        [Display(Name = "Username")]
        public string Username { get; set; }

        [DataType(DataType.Password)]
        [Display(Name = "Password")]
        public string Password { get; set; }

        [Display(Name = "Remember me")]
        public bool RememberMe { get; set; }

        public string ServiceErrorMessage { get; set; }
    }
}
