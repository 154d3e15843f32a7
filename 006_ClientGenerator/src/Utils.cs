/*
 * Collects registry read and write helpers, public address and portal host discovery, port
 * selection, a WOW64 check and the WinStation name lookup. GetWebPortalURL first tries the
 * certificate manager's domain list. Failing that, it tries a reverse DNS lookup of a supplied
 * address. Both paths take their port from GetPortForUrlIfNonDefault, which reads the ports kept
 * in the registry through Product.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using WebPortal.Common.Helpers;
using Common.Types;
using Microsoft.Win32;
using IniParser;
using IniParser.Model;
using IniParser.Parser;
using System.Text;
using ClientGenerator.Helpers;

using static ClientGenerator.Product;

namespace ClientGenerator
{
    static class Utils
    {
        internal static readonly Color DarkBlue = Color.FromArgb(31, 41, 55);

        /// <summary>
        /// kernel32 sets wow64Process to whether the given process runs under WOW64. SetLastError
        /// lets callers read the Win32 error after a false return.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true, CallingConvention = CallingConvention.Winapi)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool IsWow64Process(
    [In] IntPtr hProcess,
    [Out, MarshalAs(UnmanagedType.Bool)] out bool wow64Process
    );

        /// <summary>
        /// The second address service is asked only if the first fails or returns text that does
        /// not parse as an address. Null is returned when both fail.
        /// </summary>
        internal static IPAddress GetPublicIPAddress()
        {
            IPAddress ips = null;
            using (WebClient client = new WebClient())
            {
                client.Proxy = ProxyHelper.GetProxy();

                try
                { ips = IPAddress.Parse(client.DownloadString(@"https://api4.my-ip.io/ip")); }
                catch { }

                if (ips == null)
                {
                    try
                    { ips = IPAddress.Parse(client.DownloadString(@"http://ip-lookup.example/cgi-bin/ip.php")); }
                    catch { }
                }
            }
            return ips;
        }

        internal static (string fqdn, int port) GetWebPortalURL(IPAddress publicIP = null)
        {
            string fqdn = null;
            int port = 0;

            // The domain setting is a comma-separated list, and only its first entry is used after
            // trimming spaces: "portal.example.com, alt.example.com" gives "portal.example.com"
            // with the HTTPS port rule. Invalid lines are skipped by the parser instead of raising
            // an error.
            if (fqdn == null && File.Exists(Product.FreeCertificateManagerIniFilePath))
            {
                IniData fcmData = new FileIniDataParser(new IniDataParser() { Configuration = { SkipInvalidLines = true, AssigmentSpacer = "" } }).ReadFile(Product.FreeCertificateManagerIniFilePath, Encoding.UTF8);
                if (fcmData.Sections.ContainsSection("settings") && fcmData.Sections["settings"].ContainsKey("domain"))
                {
                    string domain = fcmData["settings"]["domain"];

                    if (!string.IsNullOrEmpty(domain))
                    {
                        var allDomains = domain.Split(',');
                        for (int i = 0; i < allDomains.Length; i++)
                        {
                            allDomains[i] = allDomains[i].Trim(' ');
                        }

                        fqdn = allDomains[0];
                        port = GetPortForUrlIfNonDefault("https://" + fqdn);
                    }
                }
            }

            // This blocks until nslookup closes its output, because ReadToEnd waits for the end of
            // the stream.
            if (fqdn == null && publicIP != null)
            {
                Process process = Process.Start(new ProcessStartInfo("nslookup") { Arguments = "-q=PTR " + publicIP.ToString(), RedirectStandardOutput = true, UseShellExecute = false, CreateNoWindow = true, ErrorDialog = false, WindowStyle = ProcessWindowStyle.Hidden });

                string cmdOutput = "";
                using (process)
                using (StreamReader stdout = process.StandardOutput)
                {
                    cmdOutput = stdout.ReadToEnd();
                }

                // The host name is the text between the first and second "=": output ending "name
                // = host.example" yields "host.example" after Trim. With no "=", fqdn stays null.
                var allMatches = cmdOutput.Split('=');

                if (allMatches.Length > 1)
                {
                    var location = allMatches[1].Trim();
                    var testWebClient = new WebClient();
                    testWebClient.Proxy = ProxyHelper.GetProxy();

                    // The name is kept only if a request to it succeeds, over HTTPS first and then
                    // HTTP. If both fail, the result stays (null, 0).
                    try
                    {
                        testWebClient.DownloadString("https://" + location);
                        fqdn = location;
                        port = GetPortForUrlIfNonDefault("https://" + fqdn);
                    }
                    catch
                    {
                        try
                        {
                            testWebClient.DownloadString("http://" + location);
                            fqdn = location;
                            port = GetPortForUrlIfNonDefault("http://" + fqdn);
                        }
                        catch { }
                    }
                    testWebClient.Dispose();
                }
            }
            return (fqdn, port);
        }

        internal static int GetPortForUrlIfNonDefault(string url)
        {
            int port = 0;
            if (url.StartsWith("https://") && Product.HTTPSPort != 443)
                port = Product.HTTPSPort;
            if (url.StartsWith("http://") && Product.HTTPPort != 80)
                port = Product.HTTPPort;

            return port;
        }

        internal static object RegRead(string keyName, string valueName, object defaultValue)
        {
            // Registry.GetValue returns null when the key itself is missing, and defaultValue when
            // only the value is missing. The null check makes both cases return defaultValue.
            object result = Registry.GetValue(keyName, valueName, defaultValue);
            if (result == null)
                result = defaultValue;

            return result;
        }

        internal static void RegWrite(string keyName, string valueName, object value, RegistryValueKind valueKind)
        {
            Registry.SetValue(keyName, valueName, value, valueKind);
        }

        internal static bool CanShowHelpTiles()
        {
            return Product.Name != "RDS-WebAccess" && File.Exists(Path.Combine(Product.UserDesktopFilesPath, "documentation.txt"));
        }

        internal static bool IsWow64()
        {
            // A 64-bit process reports true without asking Windows. A 32-bit process calls
            // kernel32 only on version 5.1 or later, and older versions or a failed call give
            // false.
            if (IntPtr.Size == 8)
                return true;
            else
            {
                if ((OsVersion.Current.Major == 5 && OsVersion.Current.Minor >= 1) || OsVersion.Current.Major >= 6)
                {
                    using (Process p = Process.GetCurrentProcess())
                    {
                        bool retVal;

                        if (!IsWow64Process(p.Handle, out retVal))
                        {
                            return false;
                        }

                        return retVal;
                    }
                }
                else
                    return false;
            }
        }

        static string MelvoVoWinStationName
        {
            get
            {
                try
                {
                    // A missing AppControl.ini or any exception while reading it yields "RDP-Tcp".
                    if (File.Exists(Product.AppControlIniFilePath))
                        return new Helpers.AppControlIni().Data["Security"]["sessionname"];
                }
                catch { }

                return "RDP-Tcp";
            }
        }

        /// <summary>
        /// The result starts as "RDP-Tcp" and is replaced by a WinStation key name other than
        /// "Console". MelvoVoWinStationName is read again on each pass.
        /// </summary>
        internal static string GetWinStationName()
        {
            string winStationName = "RDP-Tcp";

            // An empty or missing setting skips the scan, and "RDP-Tcp" is returned.
            if (!string.IsNullOrEmpty(MelvoVoWinStationName))
            {
                RegistryKey readKey = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\Terminal Server\WinStations");

                if (readKey != null)
                {
                    var allWinStations = readKey.GetSubKeyNames();

                    foreach (string winStationKeyName in allWinStations)
                    {
                        // With sessionname "RDP-Tcp", the condition is false from the start and
                        // the result stays "RDP-Tcp". With sessionname "Custom" and keys
                        // "Console", "Custom" and "RDP-Tcp", the result becomes "Custom" and then
                        // stays. If the setting matches no key, the last key other than Console
                        // wins.
                        if (winStationKeyName != "Console" && winStationName != Utils.MelvoVoWinStationName)
                            winStationName = winStationKeyName;
                    }
                    readKey.Close();
                }
            }

            return winStationName;
        }
    }
}
