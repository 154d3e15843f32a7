/*
 * Declares the Windows API calls the portal makes through P/Invoke, with the flag, struct and
 * result types they use: a connectivity check, a domain controller lookup, a password change, and
 * acting as the user of a session.
 */
using System.Runtime.InteropServices;

namespace WebPortal.Common
{
    /// <summary>
    /// Bit flags that InternetGetConnectedState sets together, so several can be on at once and are
    /// tested with bitwise AND.
    /// </summary>
    [Flags]
    public enum ConnectionStates
    {
        INTERNET_CONNECTION_MODEM = 0x01,
        INTERNET_CONNECTION_LAN = 0x02,
        INTERNET_CONNECTION_PROXY = 0x04,
        INTERNET_CONNECTION_OFFLINE = 0x20,
        INTERNET_CONNECTION_CONFIGURED = 0x40,
    }

    /// <summary>
    /// Options for DsGetDcName; the DNS-name and flat-name flags choose how the returned names are
    /// written and are not combined.
    /// </summary>
    [Flags]
    public enum DsGetDcNameFlags : uint
    {
        DS_IP_REQUIRED = 0x00000200,
        DS_RETURN_DNS_NAME = 0x40000000,
        DS_RETURN_FLAT_NAME = 0x80000000,
    }

    /// <summary>
    /// The field order and Unicode strings must match the DOMAIN_CONTROLLER_INFO block that
    /// DsGetDcName returns a pointer to.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct DOMAIN_CONTROLLER_INFO
    {
        public string DomainControllerName;
        public string DomainControllerAddress;
        public uint DomainControllerAddressType;
        public Guid DomainGuid;
        public string DomainName;
        public string DnsForestName;
        public uint Flags;
        public string DcSiteName;
        public string ClientSiteName;
    }

    /// <summary>The NetUserChangePassword results the password reset tells apart.</summary>
    public enum ResetPasswordReturnCode
    {
        NoError = 0,
        ErrorAccessDenied = 5,
        ErrorInvalidPassword = 86,
        DomainNotFound = 1355,
        ErrorUserNotFound = 2221,
        ErrorNotPrimary = 2226,
        ErrorPasswordTooShort = 2245,
        ErrorInvalidComputer = 2351,
    }

    /// <summary>The Windows calls of the portal.</summary>
    public static class NativeMethods
    {
        [DllImport("wininet.dll", SetLastError = true)]
        public static extern bool InternetGetConnectedState(out ConnectionStates flags, int reserved);

        /// <summary>
        /// Returns 0 on success; the system allocates the buffer behind domainControllerInfo, and
        /// it must be released with NetApiBufferFree.
        /// </summary>
        [DllImport("netapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern int DsGetDcName(string computerName, string domainName, IntPtr domainGuid, string siteName, DsGetDcNameFlags flags, out IntPtr domainControllerInfo);

        [DllImport("netapi32.dll", SetLastError = true)]
        public static extern int NetApiBufferFree(IntPtr buffer);

        /// <summary>
        /// The returned status is the value that ResetPasswordReturnCode names.
        /// </summary>
        [DllImport("netapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern uint NetUserChangePassword(string domainName, string userName, string oldPassword, string newPassword);

        /// <summary>
        /// The token must be closed with CloseHandle; after ImpersonateLoggedOnUser the thread acts
        /// as that user until RevertToSelf.
        /// </summary>
        [DllImport("wtsapi32.dll", SetLastError = true)]
        public static extern bool WTSQueryUserToken(uint sessionId, out IntPtr token);

        [DllImport("advapi32.dll", SetLastError = true)]
        public static extern bool ImpersonateLoggedOnUser(IntPtr token);

        [DllImport("advapi32.dll", SetLastError = true)]
        public static extern bool RevertToSelf();

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool CloseHandle(IntPtr handle);
    }
}
