using System;
using System.Net;
using System.Net.Sockets;

namespace LorreTro.Helpers
{
    public static class SubnetMask
    {
        public static readonly IPAddress ClassA = new IPAddress(new byte[] { 255, 0, 0, 0 });
        public static readonly IPAddress ClassB = new IPAddress(new byte[] { 255, 255, 0, 0 });
        public static readonly IPAddress ClassC = new IPAddress(new byte[] { 255, 255, 255, 0 });

        /// <summary>
        /// The classful mask of an IPv4 address, from its first octet: below 128 class A, below 192
        /// class B, below 224 class C. Other addresses have no default mask.
        /// </summary>
        public static IPAddress GetDefaultSubnetMask(IPAddress address)
        {
            if (address.AddressFamily == AddressFamily.InterNetwork)
            {
                var firstOctet = address.GetAddressBytes()[0];
                if (firstOctet < 128) return ClassA;
                if (firstOctet < 192) return ClassB;
                if (firstOctet < 224) return ClassC;
            }
            throw new ArgumentException($"Unable to determine default subnet mask for '{address}'.", nameof(address));
        }
    }
}
