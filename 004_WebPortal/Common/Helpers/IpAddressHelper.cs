using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using WebPortal.Common.Extensions;

namespace WebPortal.Common.Helpers
{
    public static class IpAddressHelper
    {
        private static readonly Lazy<IPAddress> publicIpAddress = new Lazy<IPAddress>(() =>
            LocalAddresses().Select(a => a.Address).FirstOrDefault(a => !a.IsPrivate() && !IPAddress.IsLoopback(a)) ?? IPAddress.None);

        /// <summary>
        /// This machine's public address: the first of its own IPv4 addresses that is neither
        /// private nor loopback, else IPAddress.None.
        /// </summary>
        public static IPAddress CachedPublicIpAddress => publicIpAddress.Value;

        /// <summary>
        /// True when both addresses are private and the remote one lies in the subnet of the
        /// local interface that holds the local one.
        /// </summary>
        public static bool IsInSamePrivateSubnet(IPAddress remote, IPAddress local)
        {
            if (remote == null || local == null || !remote.IsPrivate() || !local.IsPrivate())
                return false;
            return local.IsInSameSubnet(remote);
        }

        internal static IEnumerable<UnicastIPAddressInformation> LocalAddresses()
        {
            return NetworkInterface.GetAllNetworkInterfaces()
                .Where(nic => nic.OperationalStatus == OperationalStatus.Up)
                .SelectMany(nic => nic.GetIPProperties().UnicastAddresses)
                .Where(a => a.Address.AddressFamily == AddressFamily.InterNetwork);
        }
    }
}
