using System.DirectoryServices.AccountManagement;
using System.Security.Principal;
using SessionPrelaunch.Common;
using WebPortal.Common.Models;

namespace WebPortal.Common.Helpers
{
    public static class CredentialHelper
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(nameof(CredentialHelper));

        /// <summary>
        /// Checks the user's Windows password (an expired one still counts as right) and tells
        /// whether the account is a local administrator and whether its password has expired.
        /// </summary>
        public static bool ValidateCredentials(AuthenticatedUser user, out bool isAdmin, out bool isPasswordExpired)
        {
            isPasswordExpired = false;
            if (!ValidateCredentials(user, out isAdmin))
                return false;
            isPasswordExpired = PasswordExpirationHelper.TryGetDaysLeft(user.Domain, user.Username, out var daysLeft) && daysLeft <= 0;
            return true;
        }

        public static bool ValidateCredentials(AuthenticatedUser user, out bool isAdmin)
        {
            isAdmin = false;
            if (!WindowsCredential.ValidateCredentials(user.Domain ?? string.Empty, user.Username, user.Password))
                return false;
            isAdmin = IsAdministrator(user.Domain, user.Username);
            return true;
        }

        /// <summary>
        /// Whether the current thread's identity (the impersonated user, if any) may create files
        /// in the folder.
        /// </summary>
        public static bool CanWriteToFolder(string path)
        {
            try
            {
                var probe = Path.Combine(path, "." + Guid.NewGuid().ToString("N"));
                using (File.Create(probe, 1, FileOptions.DeleteOnClose)) { }
                return true;
            }
            catch (Exception ex) when (ex is UnauthorizedAccessException || ex is IOException)
            {
                return false;
            }
        }

        private static bool IsAdministrator(string domain, string username)
        {
            try
            {
                using var machine = new PrincipalContext(ContextType.Machine);
                using var administrators = GroupPrincipal.FindByIdentity(machine, IdentityType.Sid, new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null).Value);
                return administrators != null && administrators.GetMembers(true).Any(member =>
                    string.Equals(member.SamAccountName, username, StringComparison.OrdinalIgnoreCase)
                    && (string.IsNullOrEmpty(domain) || domain == "." || string.Equals(member.Context.Name, domain, StringComparison.OrdinalIgnoreCase)
                        || string.Equals(member.Context.Name, Environment.MachineName, StringComparison.OrdinalIgnoreCase)));
            }
            catch (Exception ex)
            {
                log.Warn($"Cannot read the administrators of this machine: {ex.Message}");
                return false;
            }
        }
    }
}
