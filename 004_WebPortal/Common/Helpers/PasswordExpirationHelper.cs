using System.DirectoryServices;
using Microsoft.Win32;

namespace WebPortal.Common.Helpers
{
    public static class PasswordExpirationHelper
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(nameof(PasswordExpirationHelper));

        /// <summary>
        /// True when the portal is set to warn (WebmasterToolkit WebPageWindowsPasswordDisplayAlert)
        /// and the password expires within the days Windows itself warns (Winlogon
        /// PasswordExpiryWarning, 5 by default); daysLeft 0 or less means expired.
        /// </summary>
        public static bool DisplayPasswordExpirationAlert(string domain, string username, out int daysLeft)
        {
            daysLeft = int.MaxValue;
            if (!"1".Equals(RegistryHelper.RegRead(@"Software\RalleTo\JWTS\WebmasterToolkit", "WebPageWindowsPasswordDisplayAlert", "0")?.ToString()))
                return false;
            var warningDays = (int)RegistryHelper.RegRead(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Winlogon", "PasswordExpiryWarning", 5);
            return TryGetDaysLeft(domain, username, out daysLeft) && daysLeft <= warningDays;
        }

        /// <summary>
        /// Days before the account's password expires, from the account database of the domain
        /// (or of this machine); false when the password never expires or cannot be read.
        /// </summary>
        internal static bool TryGetDaysLeft(string domain, string username, out int daysLeft)
        {
            daysLeft = int.MaxValue;
            try
            {
                var container = string.IsNullOrEmpty(domain) || domain == "." ? Environment.MachineName : domain;
                using var account = new DirectoryEntry($"WinNT://{container}/{username},user");
                var maxAge = Convert.ToInt64(account.Properties["MaxPasswordAge"].Value);
                var age = Convert.ToInt64(account.Properties["PasswordAge"].Value);
                var flags = Convert.ToInt32(account.Properties["UserFlags"].Value);
                const int DONT_EXPIRE_PASSWORD = 0x10000;
                if (maxAge <= 0 || (flags & DONT_EXPIRE_PASSWORD) != 0)
                    return false;
                daysLeft = (int)Math.Floor((maxAge - age) / 86400.0);
                return true;
            }
            catch (Exception ex)
            {
                log.Debug($"Cannot read the password age of {domain}\\{username}: {ex.Message}");
                return false;
            }
        }
    }
}
