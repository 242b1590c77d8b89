/*
 * Updates a local user held in the cached settings. The handler finds the account by its original
 * name, rejects a rename onto a name already taken, encrypts any supplied password, copies the new
 * name and email onto the cached object, and saves. IsValidComplexPassword holds the password
 * rules and is applied here only when the authentication settings enforce complexity; it either
 * returns true or throws with a message naming the broken rule.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using PriraTor.WebApps.Administration.Infrastructure.Models;
using PriraTor.WebApps.Encryption;
using WelroMex.Administration;
using MediatR;

namespace WelroMex.API.Administration.LocalUsers.Requests
{
    public static class UpdateLocalUserHandler
    {
        public class Handler : IRequestHandler<UpdateLocalUserRequest, LocalUser>
        {
            private const string AdminUsername = "admin";

            private readonly IEncryptionHelper _encryptionHelper;
            private readonly SettingsManager _settingsManager;

            public Handler(
                SettingsManager settingsManager,
                IEncryptionHelper encryptionHelper)
            {
                _encryptionHelper = encryptionHelper;
                _settingsManager = settingsManager;
            }

            public async Task<LocalUser> Handle(UpdateLocalUserRequest request, CancellationToken cancellationToken)
            {
                // This is an exact, case-sensitive match, and the object it finds is the live
                // cached entry, so each assignment below edits the cache directly.
                var userToUpdate = _settingsManager.Cached.LocalUsersSettings.Users
                    .FirstOrDefault(u => u.UserName == request.OriginalUserName);

                if (userToUpdate == null)
                    throw new Exception("Username " + request.UpdateUser.UserName + " does not exists");

                // Checked only on a rename and ignoring case, so renaming to "Alice" fails while
                // another user is named "alice".
                if (request.UpdateUser.UserName != request.OriginalUserName &&
                    _settingsManager.Cached.LocalUsersSettings.Users.Any(u => string.Equals(u.UserName, request.UpdateUser.UserName, StringComparison.InvariantCultureIgnoreCase)))
                    throw new Exception("Username " + request.UpdateUser.UserName + " already in use");

                // NewPassword wins over UpdateUser.Password, and with both empty the stored
                // password stays. The password is set before the name and email change, so the
                // rules compare it with the old name and email.
                if (!string.IsNullOrEmpty(request.NewPassword))
                {
                    userToUpdate.Password = this.UpdateLocalUserPassword(userToUpdate, request.NewPassword);
                }
                else if (!String.IsNullOrEmpty(request.UpdateUser.Password))
                {
                    userToUpdate.Password = this.UpdateLocalUserPassword(userToUpdate, request.UpdateUser.Password);
                }

                userToUpdate.UserName = request.UpdateUser.UserName;
                userToUpdate.EmailAddress = request.UpdateUser.EmailAddress;

                // If saving throws, the cached user already holds the new values.
                await _settingsManager.Save();
                // Password is blanked so the stored value is not returned to the caller.
                return new LocalUser
                {
                    EmailAddress = request.UpdateUser.EmailAddress,
                    UserName = request.UpdateUser.UserName,
                    Password = ""
                };
            }

            private string UpdateLocalUserPassword(LocalUser userToUpdate, string newPassword)
            {
                if (_settingsManager.Cached.AuthenticationSettings.EnforcePasswordComplexity)
                {
                    if (IsValidComplexPassword(newPassword, userToUpdate))
                        return _encryptionHelper.Encrypt(newPassword);

                    throw new Exception("The new password does not meet the security requirements.");
                }

                return _encryptionHelper.Encrypt(newPassword);
            }
        }

        /// <summary>
        /// Throws on the first broken rule. The password must not contain the user name or the
        /// email address, ignoring case; it must be six or more characters long; and it must
        /// include three of the four character classes. Example: "abc123" has only lower case
        /// letters and digits, so it fails, while "Abc123" adds upper case and passes.
        /// </summary>
        public static bool IsValidComplexPassword(string password, LocalUser localUser)
        {
            var hasDigit = new Regex("[0-9]+");
            var hasUpperChar = new Regex("[A-Z]+");
            // Matches any six consecutive non-newline characters, so in effect it sets a minimum
            // length of six.
            var hasMinimumChars = new Regex(".{6,6}");
            var hasLowerChar = new Regex("[a-z]+");
            var hasSymbol = new Regex("[!@#$%^&*()_+=\\[{\\]};:<>|./?,-]");

            if (password.ToLower().Contains(localUser.UserName.ToLower()) ||
                (!string.IsNullOrEmpty(localUser.EmailAddress) && password.ToLower().Contains(localUser.EmailAddress.ToLower())))
            {
                throw new Exception("The new password cannot contain the user name or email address");
            }

            if (!hasMinimumChars.IsMatch(password))
            {
                throw new Exception("The new password must be at least 6 characters long");
            }

            var complexityCount = 0;

            if (hasUpperChar.IsMatch(password))
                complexityCount++;

            if (hasLowerChar.IsMatch(password))
                complexityCount++;

            if (hasDigit.IsMatch(password))
                complexityCount++;

            if (hasSymbol.IsMatch(password))
                complexityCount++;

            if (complexityCount < 3)
            {
                throw new Exception(
                    "The new password must contain 3 of the following: an upper case character, a lower case character, a number, a symbol");
            }

            return true;
        }
    }
}
