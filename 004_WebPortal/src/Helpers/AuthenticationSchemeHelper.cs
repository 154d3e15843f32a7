/*
 * Predicates that help choose an authentication scheme per request. Favicon, SAML post-back and
 * login-page requests are recognised by path or form field. SAML counts as configured when IdP
 * metadata is set. ShouldUseWindowsAuth decides whether Negotiate applies, based on the client
 * address resolved by IPHelper.GetOriginIPAddress, so forwarding headers from a local proxy can
 * change the outcome.
 */
using System;
using System.Net;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using WebPortal.Common.Extensions;
using WebPortal.Common.Helpers;
using log4net;

namespace WebPortal.Helpers
{
    internal static class AuthenticationSchemeHelper
    {
        private static readonly ILog log = LogManager.GetLogger(nameof(AuthenticationSchemeHelper));

        /// <summary>
        /// The path must match exactly, ignoring case. Subpaths and other file names are not
        /// matched.
        /// </summary>
        internal static bool IsFaviconRequest(HttpContext context)
        {
            if (context.Request.Path.Equals("/favicon.ico", StringComparison.OrdinalIgnoreCase))
            {
                log.Debug("Favicon request detected, using Cookie scheme without authentication");
                return true;
            }
            return false;
        }

        internal static bool IsSamlRequest(HttpContext context)
        {
            // Reading Request.Form reads the form body. Only the presence of a SAMLResponse field
            // matters; its value is not inspected.
            if (context.Request.HasFormContentType && context.Request.Form.TryGetValue("SAMLResponse", out var samlResponse))
            {
                log.Debug("SAMLResponse found in request, using Cookie authentication for SAML flow.");
                return true;
            }
            return false;
        }

        internal static bool IsSamlConfigured(IConfiguration configuration)
        {
            // A missing or whitespace-only Saml2:IdPMetadata value counts as not configured.
            return !string.IsNullOrWhiteSpace(configuration["Saml2:IdPMetadata"]);
        }

        internal static bool IsAutoOrFormLoginRequest(HttpContext context)
        {
            if (context.Request.Path.Equals("/Account/AutoLogin", StringComparison.OrdinalIgnoreCase) ||
                context.Request.Path.Equals("/Account/FormLogin", StringComparison.OrdinalIgnoreCase))
            {
                log.Debug("Login page request detected, using Cookie scheme without authentication");
                return true;
            }
            return false;
        }

        internal static bool ShouldUseWindowsAuth(HttpContext context, bool isEnableWindowsAuthentication)
        {
            if (!isEnableWindowsAuthentication)
            {
                log.Debug("Windows authentication is disabled.");
                return false;
            }
            log.Debug("Windows authentication is enabled, evaluating request");

            IPAddress remoteIpAddr = IPHelper.GetOriginIPAddress(context);

            // The server address is turned from IPv4-mapped IPv6 into IPv4, so it compares
            // correctly with the IPv4 client address.
            IPAddress serverIpAddr = context.Connection.LocalIpAddress;
            if (serverIpAddr != null && serverIpAddr.IsIPv4MappedToIPv6)
            {
                serverIpAddr = serverIpAddr.MapToIPv4();
            }

            log.Debug($"Server IP: {serverIpAddr} - Public IP Address: {IpAddressHelper.CachedPublicIpAddress}");

            // A client whose resolved address equals the cached public address, compared as text,
            // is handled like loopback.
            bool isLoopback = IPAddress.IsLoopback(remoteIpAddr) || remoteIpAddr.ToString() == IpAddressHelper.CachedPublicIpAddress.ToString();

            if (isLoopback)
            {
                log.Debug("Remote IP is loopback, using Negotiate authentication.");
                return true;
            }

            bool isServerPrivate = serverIpAddr.IsPrivate();
            bool isRemotePrivate = remoteIpAddr.IsPrivate();
            // Both addresses must be private and in the same subnet for the request to count as
            // internal.
            bool isInternalRequest = isLoopback || (isRemotePrivate && isServerPrivate && serverIpAddr.IsInSameSubnet(remoteIpAddr));

            if (DomainHelper.IsDomainJoined && DomainHelper.IsWorkstationTrustedByDomain && isInternalRequest)
            {
                log.Debug("Using Negotiate authentication for domain-joined and trusted workstation.");
                return true;
            }

            return false;
        }

    }
}
