using Microsoft.Win32;
using System.IO;
using System.Reflection;
using System.Security.AccessControl;
using System.Security.Principal;

namespace Api
{
    /// <summary>
    /// The product installation as the registry under HKLM\SOFTWARE\RalleTo describes it.
    /// </summary>
    internal static class Product
    {
        internal const string RalleToRegistryKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\RalleTo";
        const string JwtsRegistryKey = RalleToRegistryKey + @"\JWTS";
        const string HashesRegistryKey = RalleToRegistryKey + @"\hashes";

        private static string name;
        internal static string Name
        {
            get
            {
                if (name == null)
                    name = (string)RegRead(JwtsRegistryKey, "productname", "MelvoVo");
                return name;
            }
        }

        internal static string DisplayName => Name == "TCWS" ? "Thin Client Web Server" : Name;

        internal static string InstallPath => (string)RegRead(RalleToRegistryKey, "installpath", string.Empty);

        internal static string UserDesktopFilesPath => Path.Combine(InstallPath, @"UserDesktop\files");

        internal static string AppControlIniFilePath => Path.Combine(UserDesktopFilesPath, "AppControl.ini");

        /// <summary>
        /// The client web server's folder, which holds settings.bin.
        /// </summary>
        internal static string ClientsWebserverPath => Path.Combine(InstallPath, "Clients");

        internal static string WebRootPath => Path.Combine(ClientsWebserverPath, "www");

        internal static int HTTPPort => (int)RegRead(JwtsRegistryKey, "porthttp", 80);

        internal static int HTTPSPort => (int)RegRead(JwtsRegistryKey, "porthttps", 443);

        internal static int ApiPort => (int)RegRead(JwtsRegistryKey, "portsvce", 19955);

        /// <summary>The web portal's port for browsers, and its port for this machine's own programs.</summary>
        internal static int WebPortalPublicPort => (int)RegRead(JwtsRegistryKey, "portwebportal", 8080);

        internal static int WebPortalLocalPort => (int)RegRead(JwtsRegistryKey, "portwebportallocal", 8081);

        /// <summary>The Remote Work edition, which the web portal does not support.</summary>
        internal static bool IsRemoteWork() => Name == "RemoteWork";

        internal static int RdpPort => (int)RegRead(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Control\Terminal Server\WinStations\RDP-Tcp", "PortNumber", 3389);

        internal static string ProductVersion => (string)RegRead(JwtsRegistryKey, "version", string.Empty);

        internal static string ApiVersion => Assembly.GetExecutingAssembly().GetName().Version.ToString();

        internal static string PinCode => (string)RegRead(HashesRegistryKey, "admp", string.Empty);

        internal static object RegRead(string keyName, string valueName, object defaultValue)
        {
            object result = Registry.GetValue(keyName, valueName, defaultValue);
            if (result == null)
                result = defaultValue;

            return result;
        }

        internal static void RegWrite(string keyName, string valueName, object value, RegistryValueKind valueKind)
        {
            Registry.SetValue(keyName, valueName, value, valueKind);
        }

        internal static void RegDelete(RegistryKey key, string keyPath, string valueName)
        {
            try
            {
                using (RegistryKey k = key.OpenSubKey(keyPath, true))
                {
                    if (k != null)
                        k.DeleteValue(valueName);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Creates HKLM\subKey if needed and leaves only Administrators and SYSTEM with access to it.
        /// </summary>
        internal static void SecureKeyPathForAdmins(string subKey)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(subKey))
            {
                var security = new RegistrySecurity();
                security.SetAccessRuleProtection(true, false);
                foreach (var sid in new[] { WellKnownSidType.BuiltinAdministratorsSid, WellKnownSidType.LocalSystemSid })
                    security.AddAccessRule(new RegistryAccessRule(new SecurityIdentifier(sid, null), RegistryRights.FullControl,
                        InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit, PropagationFlags.None, AccessControlType.Allow));
                try
                {
                    key.SetAccessControl(security);
                }
                catch (System.PlatformNotSupportedException)
                {
                    // A registry without Windows ACLs (Mono keeps it in files) leaves the key as it is.
                }
            }
        }
    }
}
