using WelroMex.Models.Shared.Fields;

namespace WelroMex.Controllers
{
    /// <summary>
    ///     Provide additional meta-data and validation logic to a user info field (one that can be updated)
    ///     when passed to a view.
    /// </summary>
    public class UserInfoFieldEditorModel
    {
        /// <summary>
        /// Empty wraps null, so Field is null on an empty editor and must be checked before use.
        /// </summary>
        public UserInfoFieldEditorModel(UserInfoFieldModel field)
        {
            Field = field;
        }

        public UserInfoFieldModel Field { get; private set; }

        /// <summary>
        ///     An empty field for initialization of new fields
        /// </summary>
        public static UserInfoFieldEditorModel Empty => new UserInfoFieldEditorModel(null);
    }
}
