/*
 * Returns new byte arrays filled with pseudo-random data from one Random held per instance.
 */
using System;

namespace PriraTor.Libraries.Testing.Serilog.XunitSink.Randomisation
{
    public class RandomHelper
    {
        public const int DefaultSize = 4194304;
        /// <summary>
        /// System.Random is not thread-safe, so one instance should not be shared across parallel
        /// threads.
        /// </summary>
        private readonly Random _rand = new Random();

        public byte[] RandomBytes(int length = DefaultSize)
        {
            var bytes = new byte[length];
            _rand.NextBytes(bytes);
            return bytes;
        }
    }
}
