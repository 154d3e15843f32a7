using IniParser;
using Microsoft.Win32;
using System.IO;
using System.Text;

namespace ClientGenerator
{
    /// <summary>
    /// The Universal Printer of the server: the PDF printer driver whose settings the API (003
    /// Setting, UniversalPrinter*) keeps in HKLM\SOFTWARE\Softland\novaPDF 11.
    /// </summary>
    static class UniversalPrinter
    {
        const string DriverRegistryKey = @"SOFTWARE\Softland\novaPDF 11";

        internal static bool IsInstalled()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(DriverRegistryKey))
                return key != null;
        }
    }

    /// <summary>
    /// The Virtual Printer of the server, with its settings in vpsettings.ini of the installation
    /// (003 VirtualPrinterSettings).
    /// </summary>
    static class VirtualPrinter
    {
        /// <summary>
        /// True when its settings file is there; gives the file and its [Global] RunToolOnLogon
        /// ("No" when not set).
        /// </summary>
        internal static bool IsInstalled(out string settingsFilePath, out string runToolOnLogon)
        {
            settingsFilePath = Path.Combine(Product.UserDesktopFilesPath, "vpsettings.ini");
            runToolOnLogon = "No";
            if (!File.Exists(settingsFilePath))
                return false;

            var parser = new FileIniDataParser();
            parser.Parser.Configuration.SkipInvalidLines = true;
            string value = parser.ReadFile(settingsFilePath, Encoding.Unicode)["Global"]?["RunToolOnLogon"];
            if (!string.IsNullOrEmpty(value))
                runToolOnLogon = value;
            return true;
        }
    }
}
