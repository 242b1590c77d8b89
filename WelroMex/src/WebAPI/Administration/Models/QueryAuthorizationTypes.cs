/*
 * Constants naming the user and role query authorization kinds.
 */
namespace WelroMex.WebAPI.Administration.Models
{
    struct QueryAuthorizationTypes
    {
        public const string UserType = "user";
        public const string RoleKey = "role";
    }
}
