using System;
using System.Security.Cryptography;

namespace PriraTor.WebApps.Util
{
    public static class GuidHelper
    {
        /// <summary>
        /// The same text always gives the same Guid (the MD5 hash of its UTF-8 bytes), so an id can
        /// be derived from a name such as a folder path.
        /// </summary>
        public static Guid GenerateGuidFromString(string input)
        {
            using (var md5 = MD5.Create())
            {
                return new Guid(md5.ComputeHash(System.Text.Encoding.UTF8.GetBytes(input ?? string.Empty)));
            }
        }
    }
}
