using System.Net;
using WebPortal.Common.Helpers;

namespace WebPortal.Common.Extensions
{
    public static class IPAddressExtensions
    {
        /// <summary>
        /// IPv4 10/8, 172.16/12, 192.168/16 and 169.254/16; IPv6 unique-local and link-local.
        /// </summary>
        public static bool IsPrivate(this IPAddress address)
        {
            if (address.IsIPv4MappedToIPv6)
                address = address.MapToIPv4();
            if (address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6)
                return address.IsIPv6LinkLocal || address.IsIPv6UniqueLocal || address.IsIPv6SiteLocal;
            var b = address.GetAddressBytes();
            return b[0] == 10 || (b[0] == 172 && b[1] >= 16 && b[1] <= 31) || (b[0] == 192 && b[1] == 168) || (b[0] == 169 && b[1] == 254);
        }

        /// <summary>
        /// True when the remote address lies in the subnet of the local interface that holds the
        /// server address.
        /// </summary>
        public static bool IsInSameSubnet(this IPAddress server, IPAddress remote)
        {
            if (server.IsIPv4MappedToIPv6)
                server = server.MapToIPv4();
            if (remote.IsIPv4MappedToIPv6)
                remote = remote.MapToIPv4();
            var local = IpAddressHelper.LocalAddresses().FirstOrDefault(a => a.Address.Equals(server));
            if (local == null || remote.AddressFamily != server.AddressFamily)
                return false;
            var mask = local.IPv4Mask.GetAddressBytes();
            var s = server.GetAddressBytes();
            var r = remote.GetAddressBytes();
            return Enumerable.Range(0, 4).All(i => (s[i] & mask[i]) == (r[i] & mask[i]));
        }
    }
}
