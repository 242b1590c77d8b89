/*
 * Provides an application key manager in which listing, creation and deletion all throw. Alongside
 * it sits a nested key type with a fixed id, owner admin and a development name.
 */
using System.Linq;
using System.Security.Principal;
using PriraTor.WebApps.Authentication;

namespace WelroMex.Authentication.ApplicationKeys
{

       internal class TestApplicationKeyManagerService : IApplicationKeyManagerService
        {
                private static string _key = "YOUR_TEST_APPLICATION_KEY";

                internal class TestApplicationKey : IApplicationKey
                {
                        public string User { get; } = "admin";
                        public string Name { get; } = "Test Development Key";
                        /// <summary>
                        /// The id is read from the static field each time a key is constructed.
                        /// </summary>
                        public string Id { get; } = _key;
                        /// <summary>
                        /// Enabled has no initializer or setter, so it is always false.
                        /// </summary>
                        public bool Enabled { get; }
                }

                private readonly IAuthenticationService _authService;

                public TestApplicationKeyManagerService(
                        IAuthenticationService authService)
                {
                        _authService = authService;
                }

                public IQueryable<IApplicationKey> GetKeys()
                {
                        // Listing throws InvalidOperationException, while Create and Delete throw
                        // NotSupportedException.
                        throw new System.InvalidOperationException();
                }

                public IApplicationKey Create(IPrincipal user)
                {
                        throw new System.NotSupportedException();
                }

                public void Delete(string key)
                {
                        throw new System.NotSupportedException();
                }
        }
}
