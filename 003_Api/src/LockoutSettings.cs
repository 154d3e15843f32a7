using System.IO;
using System.Text;
using IniParser;
using IniParser.Model;

namespace Api
{
    /// <summary>
    /// The account lockout settings of the web portal, in lockoutsettings.ini (UTF-16) beside
    /// AppControl.ini.
    /// </summary>
    internal class LockoutSettings
    {
        private static string FilePath => Path.Combine(Product.UserDesktopFilesPath, "lockoutsettings.ini");

        internal IniData Values { get; private set; } = new IniData();

        internal static LockoutSettings Load()
        {
            var settings = new LockoutSettings();
            if (File.Exists(FilePath))
                settings.Values = new FileIniDataParser().ReadFile(FilePath, Encoding.Unicode);
            return settings;
        }

        internal void Save()
        {
            new FileIniDataParser().WriteFile(FilePath, Values, Encoding.Unicode);
        }
    }
}
