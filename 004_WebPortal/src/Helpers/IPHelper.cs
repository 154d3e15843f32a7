/*
 * Works out the client address of a request. It starts from the socket peer, and a forwarding
 * header may replace it only when that peer is loopback or the server's own address. The headers
 * are tried in order: X-Forwarded-Yes, then the last X-Forwarded-For entry, then X-Real-IP. The
 * result is turned from IPv4-mapped IPv6 into IPv4.
 */
using Microsoft.AspNetCore.Http;
using log4net;
using System;
using System.Linq;
using System.Net;
using System.Security.Authentication;
using System.Security.Principal;


namespace WebPortal.Helpers
{
    public static class IPHelper
    {
        private static readonly ILog log = LogManager.GetLogger(nameof(IPHelper));

        internal static IPAddress GetOriginIPAddress(this HttpContext context)
        {
            IPAddress remoteIpAddr = context.Connection.RemoteIpAddress;
            log.Debug($"Remote IP: {remoteIpAddr}");

            // All three headers are read and logged before the decision. An absent header reads as
            // an empty string.
            var xrealip = context.Request.Headers["X-Real-IP"].ToString();
            log.Debug("X-Real-IP header: " + xrealip);
            var xforwardedyes = context.Request.Headers["X-Forwarded-Yes"].ToString();
            log.Debug("X-Forwarded-Yes header: " + xforwardedyes);
            var xforwardedfor = context.Request.Headers["X-Forwarded-For"].ToString();
            log.Debug("X-Forwarded-For header: " + xforwardedfor);

            if (!IsFromLocalProxy(context))
            {
                log.Debug("Connection does not come from a local proxy, forwarding headers ignored");
            }
            else if (TryParseIpAddress(xforwardedyes, out var xforwardedyesIP))
            {
                remoteIpAddr = xforwardedyesIP;
                log.Debug($"Using X-Forwarded-Yes as remote address: {remoteIpAddr}");
            }
            else if (!string.IsNullOrWhiteSpace(xforwardedfor))
            {
                var xffIP = xforwardedfor.Split(',').Last().Trim();
                if (TryParseIpAddress(xffIP, out var xffIPAddr))
                {
                    remoteIpAddr = xffIPAddr;
                    log.Debug($"Using X-Forwarded-For as remote address: {remoteIpAddr}");
                }
            }
            else if (TryParseIpAddress(xrealip, out var xrealipAddr))
            {
                remoteIpAddr = xrealipAddr;
                log.Debug($"Using X-Real-IP as remote address: {remoteIpAddr}");
            }

            if (remoteIpAddr != null && remoteIpAddr.IsIPv4MappedToIPv6)
            {
                remoteIpAddr = remoteIpAddr.MapToIPv4();
            }

            log.Debug($"Final Remote IP: {remoteIpAddr}");
            return remoteIpAddr;
        }

        /// <summary>
        /// A null peer is never a local proxy. Otherwise the peer must be loopback or equal to the
        /// local address the connection arrived on, after both are mapped to IPv4.
        /// </summary>
        private static bool IsFromLocalProxy(HttpContext context)
        {
            IPAddress peer = context.Connection.RemoteIpAddress;
            if (peer == null)
            {
                return false;
            }
            if (peer.IsIPv4MappedToIPv6)
            {
                peer = peer.MapToIPv4();
            }
            if (IPAddress.IsLoopback(peer))
            {
                return true;
            }

            IPAddress local = context.Connection.LocalIpAddress;
            if (local != null && local.IsIPv4MappedToIPv6)
            {
                local = local.MapToIPv4();
            }
            return local != null && peer.Equals(local);
        }

        private static bool TryParseIpAddress(string ipString, out IPAddress ipAddress)
        {
            ipAddress = null;
            if (string.IsNullOrWhiteSpace(ipString))
            {
                return false;
            }

            string cleanIpString = ipString.Trim();

            if (cleanIpString.StartsWith('['))
            {
                int closingBracketIndex = cleanIpString.IndexOf(']');
                if (closingBracketIndex > 0)
                {
                    cleanIpString = cleanIpString.Substring(1, closingBracketIndex - 1);
                }
            }
            else if (cleanIpString.Contains(':'))
            {
                int colonCount = cleanIpString.Count(c => c == ':');
                if (colonCount == 1)
                {
                    cleanIpString = cleanIpString.Split(':')[0];
                }
            }

            return IPAddress.TryParse(cleanIpString, out ipAddress);
        }
    }
}
