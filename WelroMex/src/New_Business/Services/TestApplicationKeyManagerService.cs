/*
 * Serves a single fixed development key owned by "admin" instead of stored keys; listing keys is
 * not supported, and GetKeys throws InvalidOperationException.
 */
using System;
using System.Linq;
using System.Security.Principal;

namespace WelroMex.New_Business.Services
{
    internal partial class TestApplicationKeyManagerService : IApplicationKeyManagerService
    {
        internal class TestApplicationKey : IApplicationKey
        {
            public bool Enabled { get; }
            public string User { get; } = "admin";
            public string Name { get; } = "Test Development Key";
            /// <summary>
            /// Takes its id from the static _key, so every instance reports the same id; Enabled is
            /// never set and stays false.
            /// </summary>
            public string Id { get; } = _key;
        }

        private static string _key = "<TEST_APPLICATION_KEY>";
        private readonly IAuthenticationService _authService;

        public TestApplicationKeyManagerService(IAuthenticationService authService)
        {
            _authService = authService;
        }

        public IQueryable<IApplicationKey> GetKeys()
        {
            throw new InvalidOperationException();
        }
    }
}
