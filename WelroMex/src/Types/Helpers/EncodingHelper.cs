/*
 * Converts text to and from the URL-safe Base64 token form of its UTF-8 bytes using
 * HttpServerUtility. A null input is treated as an empty string, and a null decode result becomes
 * an empty string.
 */
using System.Text;
using System.Web;

namespace WelroMex.Types.Helpers
{
    public class EncodingHelper
    {

        public string ToBase64(string input)
        {
            if (input == null)
            {
                input = "";
            }
            return HttpServerUtility.UrlTokenEncode(Encoding.UTF8.GetBytes(input));
        }

        public string FromBase64(string input)
        {
            if (input == null)
            {
                input = "";
            }
            byte[] data = (HttpServerUtility.UrlTokenDecode(input) ?? new byte[]{});

            return Encoding.UTF8.GetString(data);
        }
    }
}
