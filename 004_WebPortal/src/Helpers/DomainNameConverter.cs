/*
 * Checks whether a string is a dotted DNS-style name, and converts a domain name between its DNS
 * and NetBIOS forms. Each conversion asks the Windows domain controller locator, DsGetDcName, for
 * a controller and reads back the domain name it reports in the requested form. On failure the
 * conversion returns null. The native result buffer is freed in a finally block.
 */
using System;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using WebPortal.Common;

namespace WebPortal.Helpers
{
    public static class DomainNameConverter
    {

        /// <summary>
        /// Each label is letters, digits and inner hyphens, with no length limits applied.
        /// </summary>
        static readonly Regex FqdnPattern = new Regex(@"^[a-zA-Z0-9]([-a-zA-Z0-9]*[a-zA-Z0-9])?(\.[a-zA-Z0-9]([-a-zA-Z0-9]*[a-zA-Z0-9])?)*$", RegexOptions.Compiled);

        public static bool IsFqdn(string input)
        {
            if (string.IsNullOrWhiteSpace(input))
            {
                return false;
            }

            // The input is trimmed and lower-cased before the checks. Examples: "
            // Corp.Example.com" gives true, "corp" fails the dot check, and "-a.b" fails the
            // pattern.
            var inputTrimed = input.Trim().ToLower();

            if (!inputTrimed.Contains('.'))
            {
                return false;
            }

            if (inputTrimed.StartsWith('.') || inputTrimed.EndsWith('.') || inputTrimed.Contains(".."))
            {
                return false;
            }

            if (!FqdnPattern.IsMatch(inputTrimed))
            {
                return false;
            }

            return true;
        }

        public static string FqdnToNetbios(string dnsDomainName)
        {
            IntPtr pDcInfo;
            // DS_RETURN_FLAT_NAME makes DomainName hold the NetBIOS name. DS_IP_REQUIRED asks for
            // a controller that has an IP address.
            var flags = DsGetDcNameFlags.DS_RETURN_FLAT_NAME | DsGetDcNameFlags.DS_IP_REQUIRED;

            int hr = NativeMethods.DsGetDcName(null, dnsDomainName, IntPtr.Zero, null, flags, out pDcInfo);
            if (hr != 0 || pDcInfo == IntPtr.Zero)
            {
                return null;
            }

            // PtrToStructure copies the struct, including its string, into managed memory, so the
            // native buffer can be freed right after.
            try
            {
                var dcInfo = Marshal.PtrToStructure<DOMAIN_CONTROLLER_INFO>(pDcInfo);
                return dcInfo.DomainName;
            }
            finally
            {
                NativeMethods.NetApiBufferFree(pDcInfo);
            }
        }

        public static string NetbiosToFqdn(string netbiosDomainName)
        {
            IntPtr pDcInfo;
            // Same lookup as FqdnToNetbios, but DS_RETURN_DNS_NAME makes DomainName hold the DNS
            // form.
            var flags = DsGetDcNameFlags.DS_RETURN_DNS_NAME | DsGetDcNameFlags.DS_IP_REQUIRED;

            int hr = NativeMethods.DsGetDcName(null, netbiosDomainName, IntPtr.Zero, null, flags, out pDcInfo);
            if (hr != 0 || pDcInfo == IntPtr.Zero)
            {
                return null;
            }

            try
            {
                var dcInfo = Marshal.PtrToStructure<DOMAIN_CONTROLLER_INFO>(pDcInfo);
                return dcInfo.DomainName;
            }
            finally
            {
                NativeMethods.NetApiBufferFree(pDcInfo);
            }
        }
    }
}
