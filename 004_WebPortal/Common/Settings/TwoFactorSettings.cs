using IniParser;
using IniParser.Model;
using System.Text;

namespace WebPortal.Common.Settings
{
    public enum EnabledStatus
    {
        Disabled,
        Enabled,
        MaxGroupsReached,
        AgentGroup,
        AdminGroup,
    }

    /// <summary>
    /// Two-factor authentication settings: [Global] of twofactorsettings.ini beside AppControl.ini.
    /// Enabled=yes switches it on for every user, except the members of the groups listed (';'
    /// separated) in AgentGroups and AdminGroups; AllowNotConfiguredUsers=yes lets users sign in
    /// while it is off for them; ValidityBeforeFirstSession is the seconds a validated code opens
    /// the first session (60 by default).
    /// </summary>
    public class TwoFactorSettings
    {
        private readonly KeyDataCollection values;

        public TwoFactorSettings()
        {
            values = IniStore.Read("twofactorsettings.ini")["Global"];
        }

        public bool IsEnabled() => "yes".Equals(values["Enabled"]);

        public bool GetAllowNotConfiguredUsers() => "yes".Equals(values["AllowNotConfiguredUsers"]);

        public int GetValidityBeforeFirstSession() => int.TryParse(values["ValidityBeforeFirstSession"], out var seconds) ? seconds : 60;

        public EnabledStatus GetEnabledStatus(string domainLogin)
        {
            if (!IsEnabled())
                return EnabledStatus.Disabled;
            if (Helpers.Groups.IsMemberOfAtLeastOneGroup(domainLogin, Models.ApplicationAssignment.SplitUsersGroupsServersValue(values["AdminGroups"]), ""))
                return EnabledStatus.AdminGroup;
            if (Helpers.Groups.IsMemberOfAtLeastOneGroup(domainLogin, Models.ApplicationAssignment.SplitUsersGroupsServersValue(values["AgentGroups"]), ""))
                return EnabledStatus.AgentGroup;
            return EnabledStatus.Enabled;
        }
    }

    /// <summary>
    /// The users' time-based one-time password secrets (Base32): [Secrets] of twofactorsecrets.ini
    /// beside AppControl.ini, one DOMAIN\user key each. A user with a secret has activated 2FA.
    /// </summary>
    public class TwoFactorSecrets
    {
        private readonly IniData data = IniStore.Read("twofactorsecrets.ini");

        public bool IsActivated(string domainLogin) => !string.IsNullOrEmpty(GetSecret(domainLogin));

        public string GetSecret(string domainLogin) => data["Secrets"][domainLogin];

        /// <summary>Activates 2FA for the user with the secret his authenticator app holds.</summary>
        public void Save(string domainLogin, string secret)
        {
            data["Secrets"][domainLogin] = secret;
            IniStore.Write("twofactorsecrets.ini", data);
        }
    }

    internal static class IniStore
    {
        /// <summary>An ini file beside AppControl.ini (UTF-8, or UTF-16 with its byte order mark); empty when missing.</summary>
        internal static IniData Read(string fileName)
        {
            var path = Path.Combine(Api.Product.UserDesktopFilesPath, fileName);
            return File.Exists(path) ? new FileIniDataParser().ReadFile(path, Encoding.UTF8) : new IniData();
        }

        internal static void Write(string fileName, IniData data)
        {
            new FileIniDataParser().WriteFile(Path.Combine(Api.Product.UserDesktopFilesPath, fileName), data, Encoding.UTF8);
        }
    }
}
