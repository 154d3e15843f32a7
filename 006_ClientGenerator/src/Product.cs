/*
 * Reads product settings from fixed registry keys under HKEY_LOCAL_MACHINE and builds file paths
 * from the stored install path. Only the product name is cached. The ports, install path and other
 * values are read from the registry on each access, and the port setters write DWORD values back.
 */
using Microsoft.Win32;
using System;
using System.IO;

namespace ClientGenerator
{
    class Product
    {
        internal const string DigitalRiverRegistryKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Digital River";
        const string JwtsRegistryKey = DigitalRiverRegistryKey + @"\" + "JWTS";

        static string name;
        /// <summary>
        /// The first value read is kept in name, so later registry changes are not seen. Without a
        /// stored value, the built-in default name is used.
        /// </summary>
        internal static string Name
        {
            get
            {
                if (name == null)
                    name = (string)Utils.RegRead(JwtsRegistryKey, "productname", "MelvoVo");
                return name;
            }
        }

        const string HashesRegistryKey = DigitalRiverRegistryKey + @"\" + "hashes";

        internal static string AppControlIniFilePath => Path.Combine(Product.UserDesktopFilesPath, "AppControl.ini");

        internal static int HTTPPort
        {
            get
            {
                // The stored value must be a DWORD for the int cast to work. When it is absent, 80
                // is returned here and 443 for HTTPS.
                return (int)Utils.RegRead(JwtsRegistryKey, "porthttp", 80);
            }
            set
            {
                Utils.RegWrite(JwtsRegistryKey, "porthttp", value, RegistryValueKind.DWord);
            }
        }

        internal static int HTTPSPort
        {
            get
            {
                return (int)Utils.RegRead(JwtsRegistryKey, "porthttps", 443);
            }
            set
            {
                Utils.RegWrite(JwtsRegistryKey, "porthttps", value, RegistryValueKind.DWord);
            }
        }


        internal static string InstallPath
        {
            get
            {
                // With no stored value this is empty, and UserDesktopFilesPath becomes the
                // relative path "UserDesktop\files".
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

        internal static string FreeCertificateManagerIniFilePath
        {
            get
            {
                // The file under cert is preferred when it exists. Otherwise the .lego path is
                // returned whether or not that file exists.
                if (File.Exists(Path.Combine(Product.UserDesktopFilesPath, @"cert\FreeCertificateManager.ini")))
                    return Path.Combine(Product.UserDesktopFilesPath, @"cert\FreeCertificateManager.ini");

                return Path.Combine(Product.UserDesktopFilesPath, @".lego\FreeCertificateManager.ini");
            }
        }

        internal static string AppDataCommonDir
        {
            get
            {
                return Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            }
        }

        internal static string PinCode
        {
            get
            {
                return (string)Utils.RegRead(HashesRegistryKey, "admp", string.Empty);
            }
        }
    }
}
