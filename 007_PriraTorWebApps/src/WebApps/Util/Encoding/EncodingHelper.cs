using System.Web;

namespace PriraTor.WebApps.Util.Encoding
{
    /// <summary>
    /// ToBase64 and FromBase64 use the URL-safe Base64 form, so the text can travel in a route or
    /// query string; ToHTMLBase64 gives plain Base64 for use in a page. Null input gives null.
    /// </summary>
    public class EncodingHelper
    {
        public string ToBase64(string input) =>
            input == null ? null : HttpServerUtility.UrlTokenEncode(System.Text.Encoding.UTF8.GetBytes(input));

        /// <summary>
        /// Throws FormatException when the input is not URL-safe Base64.
        /// </summary>
        public string FromBase64(string input)
        {
            if (input == null)
            {
                return null;
            }

            var bytes = input.Length == 0 ? new byte[0] : HttpServerUtility.UrlTokenDecode(input);
            if (bytes == null)
            {
                throw new System.FormatException("Input is not URL-safe Base64");
            }

            return System.Text.Encoding.UTF8.GetString(bytes);
        }

        public string ToHTMLBase64(byte[] input) => input == null ? null : System.Convert.ToBase64String(input);
    }
}
