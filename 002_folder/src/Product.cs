/*
 * Resolves the product name and install folder from the local-machine registry, and builds the
 * paths of the desktop files that live under that folder. The name is read once and then cached.
 * The install path is read again on every access, so every path built from it follows the
 * registry's current value.
 */
using Microsoft.Win32;
using System.IO;

namespace folder
{
    static class Product
    {
        internal const string DigitalRiverRegistryKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Digital River";
        internal const string JwtsRegistryKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Digital River\JWTS";

        private static string name = null;
        internal static string Name
        {
            get
            {
                // Read once per process, so a later change to the registry is not seen by this
                // property.
                if (name == null)
                {
                    name = (string)Utils.RegRead(JwtsRegistryKey, "productname", "MelvoVo");
                }
                return name;
            }
        }

        internal static string DisplayName
        {
            get
            {
                // One stored product code gets a longer, readable title; any other name is shown
                // as stored.
                if (Name == "TCWS")
                {
                    return "Thin Client Web Server";
                }
                return Name;
            }
        }

        internal static string InstallPath
        {
            get
            {
                // A missing key or value yields an empty string, and Path.Combine then produces
                // relative paths such as UserDesktop\files.
                return (string)Utils.RegRead(DigitalRiverRegistryKey, "installpath", string.Empty);
            }
        }

        internal static string FloatingPanelIniFilePath
        {
            get
            {
                return Path.Combine(InstallPath, @"UserDesktop\floatingpanel.ini");
            }
        }

        internal static string UserDesktopFilesPath
        {
            get
            {
                return Path.Combine(InstallPath, @"UserDesktop\files");
            }
        }

        internal static string AppControlIniFilePath
        {
            get
            {
                return Path.Combine(UserDesktopFilesPath , "AppControl.ini");
            }
        }
    }
}
