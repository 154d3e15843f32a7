/*
 * Reads the portal's theme and sign-in switches once, when the object is made, into read-only
 * properties. Each switch is wrapped in a WebPortalSetting, which gives its raw text and a boolean
 * reading.
 */
using IniParser;
using IniParser.Model;
using System.Text;

namespace WebPortal.Common.Models
{
    /// <summary>
    /// The web portal's settings: [WebPortal] of webportalsettings.ini beside AppControl.ini
    /// (UTF-16 or UTF-8), read when the object is made. The Creative theme is the default.
    /// </summary>
    public class ReadOnlyWebPortalSettings
    {
        public string Theme { get; }
        public WebPortalSetting RememberCredentials { get; }
        public WebPortalSetting IsWebCredentials { get; }
        public WebPortalSetting AllowAutoLaunchApplications { get; }

        public ReadOnlyWebPortalSettings()
        {
            var path = Path.Combine(Api.Product.UserDesktopFilesPath, "webportalsettings.ini");
            // A missing file gives an empty section, so every key below reads null and takes its
            // default.
            var section = File.Exists(path) ? new FileIniDataParser().ReadFile(path, Encoding.UTF8)["WebPortal"] : new KeyDataCollection();
            Theme = section["Theme"] ?? "Creative";
            RememberCredentials = new WebPortalSetting(section["RememberCredentials"] ?? "false");
            IsWebCredentials = new WebPortalSetting(section["IsWebCredentials"] ?? "false");
            AllowAutoLaunchApplications = new WebPortalSetting(section["AllowAutoLaunchApplications"] ?? "false");
        }
    }

    public class WebPortalSetting
    {
        public string Value { get; }
        /// <summary>
        /// Only the text "true", in any letter case, counts as on; "yes", "1" or a null Value all
        /// read false.
        /// </summary>
        public bool BooleanValue => "true".Equals(Value, StringComparison.OrdinalIgnoreCase);

        public WebPortalSetting(string value)
        {
            Value = value;
        }
    }
}
