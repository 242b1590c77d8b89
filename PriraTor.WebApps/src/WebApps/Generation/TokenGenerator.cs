using System.Security.Cryptography;
using System.Text;

namespace PriraTor.WebApps.Generation
{
    /// <summary>
    /// Makes random tokens that people can read out and type: capitals and digits, without the easily
    /// confused I, O, 0 and 1.
    /// </summary>
    public class TokenGenerator
    {
        private const string Alphabet = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";
        private const int Length = 10;

        public string Generate()
        {
            var bytes = new byte[Length];
            using (var random = RandomNumberGenerator.Create())
                random.GetBytes(bytes);

            var token = new StringBuilder(Length);
            foreach (var b in bytes)
                token.Append(Alphabet[b % Alphabet.Length]);
            return token.ToString();
        }
    }
}
