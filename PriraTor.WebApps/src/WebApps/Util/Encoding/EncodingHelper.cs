using System;

namespace PriraTor.WebApps.Util.Encoding
{
    /// <summary>
    /// ToBase64 and FromBase64 use the URL token form of Base64 (as HttpServerUtility.UrlTokenEncode
    /// writes it: '-' and '_' for '+' and '/', and the padding replaced by a trailing digit counting
    /// it), so the text can travel in a route or query string; ToHTMLBase64 gives plain Base64 for
    /// use in a page. Text is UTF-8. Null input gives null.
    /// </summary>
    public class EncodingHelper
    {
        public string ToBase64(string input)
        {
            if (input == null)
            {
                return null;
            }

            var base64 = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(input));
            if (base64.Length == 0)
            {
                return string.Empty;
            }

            var trimmed = base64.TrimEnd('=');
            return trimmed.Replace('+', '-').Replace('/', '_') + (base64.Length - trimmed.Length);
        }

        /// <summary>
        /// Throws FormatException when the input is not in the URL token form.
        /// </summary>
        public string FromBase64(string input)
        {
            if (input == null)
            {
                return null;
            }

            if (input.Length == 0)
            {
                return string.Empty;
            }

            var padding = input[input.Length - 1] - '0';
            if (padding < 0 || padding > 2)
            {
                throw new FormatException("Input is not URL token Base64");
            }

            var base64 = input.Substring(0, input.Length - 1).Replace('-', '+').Replace('_', '/') + new string('=', padding);
            return System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(base64));
        }

        public string ToHTMLBase64(byte[] input) => input == null ? null : Convert.ToBase64String(input);
    }
}
