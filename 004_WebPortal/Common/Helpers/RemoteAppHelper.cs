using System.Diagnostics;
using WebPortal.Common.Models;
using WebPortal.Common.Settings.Enums;

namespace WebPortal.Common.Helpers
{
    public static class RemoteAppHelper
    {
        private static string SetupPath => Path.Combine(Api.Product.WebRootPath, "RemoteAppClient", "Setup-RemoteAppClient.exe");

        /// <summary>The RemoteApp plugin can be offered when its setup is in the web root.</summary>
        public static bool ShowRemoteAppPluginDownload()
        {
            return File.Exists(SetupPath);
        }

        /// <summary>
        /// A plugin older than the setup in the web root must update; told not to update
        /// ("noupdate", the number of times it was asked), it gets the minimum-version notice
        /// instead. noatt is that number.
        /// </summary>
        public static UpdateStatus GetUpdateStatus(string setupExePath, string clientVersion, string noupdate, out int noatt)
        {
            int.TryParse(noupdate, out noatt);
            if (!File.Exists(setupExePath) || !Version.TryParse(FileVersionInfo.GetVersionInfo(setupExePath).FileVersion, out var latest)
                || !Version.TryParse(clientVersion, out var client) || client >= latest)
                return UpdateStatus.UP_TO_DATE;
            return string.IsNullOrEmpty(noupdate) ? UpdateStatus.UPDATE_REQUIRED : UpdateStatus.MINIMUM_VERSION_REQUIRED;
        }

        /// <summary>The answer to the plugin: the content, after the number of times it was told not to update.</summary>
        public static string FormatResponse(int noatt, string content)
        {
            return noatt > 0 ? $"-noatt {noatt} {content}" : content;
        }

        public static string GetMiniumVersionMessage()
        {
            return "\"" + Api.Lang.Translate("V19", "RemoteAppPluginUpdateAvailable") + "\"";
        }

        public static string GetMiniumVersionMessageUrl()
        {
            return "/RemoteAppClient";
        }

        /// <summary>The port the portal was reached on, else the scheme's default.</summary>
        public static int GetLocalServerWebPort(int? requestPort, bool isHttps)
        {
            return requestPort ?? (isHttps ? 443 : 80);
        }

        /// <summary>The RemoteApp client's command line, in the options of the Connection Client.</summary>
        public static string GetParameters(string hostname, int port, AuthenticatedUser user, string applicationPath)
        {
            return $"-server {hostname} -port {port} -domain {user.Domain} -user {user.Username} -psw {user.Password} -apppath \"{applicationPath}\"";
        }
    }

    public static class RemoteAppUrlHelper
    {
        /// <summary>Where the RemoteApp plugin fetches its configuration on the target server.</summary>
        public static string GetRemoteAppUrl(string targetServerUrl)
        {
            return targetServerUrl.TrimEnd('/') + "/RemoteApp";
        }
    }
}
