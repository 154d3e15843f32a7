/*
 * Reads the product name and the install folder from HKLM registry values, and derives from that
 * folder the directory that holds per-user desktop files.
 */
using System.IO;

namespace SessionPrelaunch.Common
{
    internal class Product
    {
        const string DigitalRiverRegistryKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Digital River";
        const string JwtsRegistryKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Digital River\JWTS";

        private static string name;

        internal static string Name
        {
            get
            {
                // The first read is cached, and a missing value becomes the fixed default, so
                // later calls skip the registry.
                if (name == null)
                    name = (string)Utils.RegRead(JwtsRegistryKey, "productname", "MelvoVo");

                return name;
            }
        }

        internal static string InstallPath
        {
            get
            {
                // Not cached, so it is read again on each access. An absent value gives an empty
                // string, which makes UserDesktopFilesPath the relative path UserDesktop\files.
                return (string)Utils.RegRead(DigitalRiverRegistryKey, "installpath", string.Empty);
            }
        }


        internal static string UserDesktopFilesPath
        {
            get
            {
                return Path.Combine(InstallPath, @"UserDesktop\files");
            }
        }
    }
}
