namespace WelroMex.WebAPI.Administration.Models
{
    /// <summary>
    /// One search term of a permission query (users are searched by it, roles filtered on it).
    /// </summary>
    public class AuthorizationQueryTermModel
    {
        public string Term { get; set; }
    }
}
