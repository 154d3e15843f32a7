using System.DirectoryServices.AccountManagement;
using System.DirectoryServices.ActiveDirectory;

namespace WebPortal.Common.Helpers
{
    public static class DomainHelper
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(nameof(DomainHelper));

        /// <summary>Whether this machine is a member of a domain.</summary>
        public static bool IsDomainJoined => !string.IsNullOrEmpty(System.Net.NetworkInformation.IPGlobalProperties.GetIPGlobalProperties().DomainName);

        /// <summary>Whether the domain answers for this machine's account (the trust holds).</summary>
        public static bool IsWorkstationTrustedByDomain
        {
            get
            {
                try
                {
                    using var computerDomain = Domain.GetComputerDomain();
                    return true;
                }
                catch (Exception ex)
                {
                    log.Debug($"The domain of this machine cannot be reached: {ex.Message}");
                    return false;
                }
            }
        }

        /// <summary>The account's display name, else the user name.</summary>
        public static string GetUserDisplayName(string domain, string username)
        {
            try
            {
                using var context = Context(domain);
                using var user = UserPrincipal.FindByIdentity(context, IdentityType.SamAccountName, username);
                if (!string.IsNullOrWhiteSpace(user?.DisplayName))
                    return user.DisplayName;
            }
            catch (Exception ex)
            {
                log.Debug($"Cannot read the display name of {domain}\\{username}: {ex.Message}");
            }
            return username;
        }

        internal static PrincipalContext Context(string domain)
        {
            return string.IsNullOrEmpty(domain) || domain == "." || domain.Equals(Environment.MachineName, StringComparison.OrdinalIgnoreCase)
                ? new PrincipalContext(ContextType.Machine)
                : new PrincipalContext(ContextType.Domain, domain);
        }
    }

    public static class Groups
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(nameof(Groups));

        /// <summary>
        /// Whether the DOMAIN\user account belongs, directly or through other groups, to one of the
        /// groups (names, DOMAIN\ optional).
        /// </summary>
        public static bool IsMemberOfAtLeastOneGroup(string domainUser, List<string> groups, string unused)
        {
            if (groups == null || groups.Count == 0)
                return false;
            try
            {
                var parts = domainUser.Split('\\', 2);
                var (domain, username) = parts.Length == 2 ? (parts[0], parts[1]) : (string.Empty, domainUser);
                using var context = DomainHelper.Context(domain);
                using var user = UserPrincipal.FindByIdentity(context, IdentityType.SamAccountName, username);
                if (user == null)
                    return false;
                var names = user.GetAuthorizationGroups().Select(g => g.SamAccountName).Where(n => n != null).ToList();
                return groups.Any(g => names.Contains(g.Split('\\').Last(), StringComparer.OrdinalIgnoreCase));
            }
            catch (Exception ex)
            {
                log.Warn($"Cannot read the groups of {domainUser}: {ex.Message}");
                return false;
            }
        }
    }
}
