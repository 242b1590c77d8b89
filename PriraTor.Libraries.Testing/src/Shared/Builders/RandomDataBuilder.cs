/*
 * Produces pseudo-random bytes, either as an endless lazy sequence refilled 32 bytes at a time or
 * as a fixed-length array cut from that sequence.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PriraTor.Libraries.Testing.Shared.Builders
{
    public static class RandomDataBuilder
    {
        /// <summary>
        /// A length of 0 or less gives an empty array, because Take yields nothing.
        /// </summary>
        public static byte[] RandomBytes(int length)
        {
            return RandomBytes().Take(length).ToArray();
        }

        public static IEnumerable<byte> RandomBytes()
        {
            // Each enumeration gets its own Random and buffer.
            var random = new Random();
            var buffer = new byte[32];

            for (;;)
            {
                random.NextBytes(buffer);
                foreach (var b in buffer)
                {
                    yield return b;
                }
            }
        }
    }
}
