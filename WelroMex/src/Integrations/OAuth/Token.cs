/*
 * Holds either a token result or an error, since the token fields and the error fields share one
 * type. ExpiresAt is an absolute time rather than a lifetime, and Invalidated stays null until it
 * is set.
 */
using System;
using System.Collections.Generic;

namespace WelroMex.Integrations.OAuth
{
    public class Token
    {
        public string AccessToken { get; set; }
        public string TokenType { get; set; }
        public string RefreshToken { get; set; }
        public DateTime? ExpiresAt { get; set; }
        public string Scope { get; set; }
        public string ErrorCode { get; set; }
        public string ErrorDescription { get; set; }
        public string ErrorUri { get; set; }

        public Dictionary<string, string> AdditionalProperties { get; set; }

        public bool? Invalidated { get; set; }
    }
}
