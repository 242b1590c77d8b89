using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Serilog;

namespace PriraTor.WebApps.SMTP.Infrastructure.SmtpServer
{
    /// <summary>
    /// The client networks allowed to connect, from entries "address" or "address/prefix". An
    /// entry that is no network is skipped with a warning. No entries allow every client.
    /// </summary>
    internal class NetworkList
    {
        private readonly ILogger _logger = Log.ForContext<NetworkList>();
        private readonly List<(byte[] Address, int Prefix)> _networks = new List<(byte[] Address, int Prefix)>();
        private readonly bool _any;

        public NetworkList(IEnumerable<string> entries)
        {
            var given = (entries ?? Enumerable.Empty<string>()).Where(e => !string.IsNullOrWhiteSpace(e)).ToList();
            // True only when no non-blank entry was given. If entries were given but all are
            // invalid, _networks stays empty and nobody is allowed.
            _any = given.Count == 0;

            foreach (var entry in given)
            {
                var parts = entry.Trim().Split('/');
                if (IPAddress.TryParse(parts[0], out var address))
                {
                    var bytes = normalise(address).GetAddressBytes();
                    // Without a "/prefix" part the entry is a single host: 32 bits for IPv4, 128
                    // for IPv6. TryParse overwrites this value when a prefix is present.
                    var prefix = bytes.Length * 8;
                    if (parts.Length == 1 || (parts.Length == 2 && int.TryParse(parts[1], out prefix) && prefix >= 0 && prefix <= bytes.Length * 8))
                    {
                        _networks.Add((bytes, prefix));
                        continue;
                    }
                }

                _logger.Warning("Allowed network {entry} is not a network and is skipped", entry);
            }
        }

        public bool Allows(IPAddress client)
        {
            if (_any)
            {
                return true;
            }

            var bytes = normalise(client).GetAddressBytes();
            // Families must match. An IPv4 network never matches an IPv6 client, and the length
            // check keeps matches from indexing past the shorter array.
            return _networks.Any(n => n.Address.Length == bytes.Length && matches(n.Address, bytes, n.Prefix));
        }

        private static bool matches(byte[] network, byte[] address, int prefix)
        {
            for (var i = 0; i < network.Length && prefix > 0; i++, prefix -= 8)
            {
                // Example with prefix 20: byte 0 uses mask 0xFF (20 left), byte 1 uses 0xFF (12
                // left), byte 2 uses 0xFF << 4 = 0xF0 (4 left), and then the loop stops. Prefix 0
                // compares nothing and so matches every address of the family.
                var mask = prefix >= 8 ? 0xFF : (byte)(0xFF << (8 - prefix));
                if ((network[i] & mask) != (address[i] & mask))
                {
                    return false;
                }
            }
            return true;
        }

        private static IPAddress normalise(IPAddress address)
        {
            return address.AddressFamily == AddressFamily.InterNetworkV6 && address.IsIPv4MappedToIPv6
                ? address.MapToIPv4()
                : address;
        }
    }
}
