/*
 * Response body holding the matched user summaries, at most twenty from the handler.
 */
namespace WelroMex.API.Users.Models
{
    public class UserSearchResponseModel
    {
        public UserSummaryModel[] Users { get; set; }
    }
}
