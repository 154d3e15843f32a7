using Common.Enums;
using Common.Types;
using log4net;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Cache;
using System.Text.RegularExpressions;
using System.Threading;

namespace Api
{
   internal class SettingsBin
   {
      internal static class Keys
      {
         internal const string DisableHttpOnly = "disable_http_only";
         internal const string DisableRdp = "disable_rdp";
         internal const string ApproveByCookie = "approve_by_cookie";
         internal const string ApproveByClientCookie = "approve_by_client_cookie";
         internal const string TimingEqualityCheck = "timing_equality_check";
         internal const string CheckTicketReferer = "check_ticket_referer";
         internal const string BrowserUserAgentCheck = "browser_user_agent_check";
         internal const string IpEqualityCheck = "ip_equality_check";
         internal const string XIpForwardHeaderMatch = "x_ip_forward_header_match";
         internal const string CheckCgiReferer = "check_cgi_referer";
         internal const string DownloadByIframeRefererRequired = "download_by_iframe_referer_required";
         internal const string DownloadFolderAnyRefererRequired = "download_folder_any_referer_required";
         internal const string RefererRequired = "jwng_referer_required";
         internal const string PageRefreshFromSameIp = "page_refresh_from_same_ip";
         internal const string WebsocketsOriginHostMatch = "websockets_origin_host_match";
         internal const string StrictWebsocketsOriginHostIntranetMatch = "strict_websockets_origin_host_intranet_match";

         private static List<string> AllKeys = new List<string>()
         {
            DisableHttpOnly,
            DisableRdp,
            ApproveByCookie,
            ApproveByClientCookie,
            TimingEqualityCheck,
            CheckTicketReferer,
            BrowserUserAgentCheck,
            IpEqualityCheck,
            XIpForwardHeaderMatch,
            CheckCgiReferer,
            DownloadByIframeRefererRequired,
            DownloadFolderAnyRefererRequired,
            RefererRequired,
            PageRefreshFromSameIp,
            WebsocketsOriginHostMatch,
            StrictWebsocketsOriginHostIntranetMatch
         };

         internal static bool IsValid(string key)
         {
            return AllKeys.Contains(key);
         }         
      }

      private static readonly ILog log = LogManager.GetLogger("SettingsBin");

      private static readonly string FilePath = Path.Combine(Product.ClientsWebserverPath, "settings.bin");

      private static readonly Dictionary<string, string> DefaultSettings = new Dictionary<string, string>()
      {
         [Keys.DisableHttpOnly] = "false",
         [Keys.DisableRdp] = "false",
         [Keys.ApproveByCookie] = "false",
         [Keys.ApproveByClientCookie] = "false",
         [Keys.TimingEqualityCheck] = "false",
         [Keys.CheckTicketReferer] = "false",
         [Keys.BrowserUserAgentCheck] = "false",
         [Keys.IpEqualityCheck] = "false",
         [Keys.XIpForwardHeaderMatch] = "false",
         [Keys.CheckCgiReferer] = "false",
         [Keys.DownloadByIframeRefererRequired] = "false", 
         [Keys.DownloadFolderAnyRefererRequired] = "false",
         [Keys.RefererRequired] = "false",
         [Keys.PageRefreshFromSameIp] = "false",
         [Keys.WebsocketsOriginHostMatch] = "false",
         [Keys.StrictWebsocketsOriginHostIntranetMatch] = "false"
      };

      //Each entry is a function that takes the tentative value in and return true if the value could be updated, false if not, false as the first boolean means "not allowed" and second element of the tuple is the reason why we don't allow the change
      //Only needed if we must prevent the API to change a value (default is that the value as is if not present in this array)
      //Takes the value as is (with any escaping that may be used for the actual save)
      private static readonly Dictionary<string, Func<string, DetailedResult>> UpdateCheckingHooks = new Dictionary<string, Func<string, DetailedResult>>()
      {
         [Keys.DisableHttpOnly] = (string value) => {
            var match = Regex.Match(value, "^\":([0-9]+)\"$");
            if (match.Success)
            {
               var tentativePort = match.Groups[1].Value;
               var configuredPort = Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\RalleTo\\JWTS", "porthttps", "443").ToString();

               if (!tentativePort.Equals(configuredPort))
               {
                  return Lang.Translate("V19", "InvalidDisableHttpOnlyValue").Replace("%CONFIGURED_PORT%", configuredPort).Replace("%NEW_PORT%", tentativePort);
               }

               //Let the user override the setting if that is what they want
               return true;
            }

            return true;
         },
      };

      //Each entry is a function that takes the value and return a modified value if really needed (most often this value is not in the proper format, ex: boolean instead on "true")
      //Must be added each time a modified value is absolutely needed
      private static readonly Dictionary<string, Func<string, string>> SettingsSavingHooks = new Dictionary<string, Func<string, string>>()
      {
         [Keys.DisableHttpOnly] = (string value) => {
            //If this setting is enabled let's actually do enable it
            if (!value.Equals("false"))
            {
               var currentHttpsPort = Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\RalleTo\\JWTS", "porthttps", "443").ToString();
               if ((value.Equals("true") && !currentHttpsPort.Equals("443")) || Regex.Match(value, "^\":[0-9]+\"$").Success)
               {
                  return "\":" + currentHttpsPort + "\"";
               }
            }

            return value;
         },
      };

      private Dictionary<string /* key */, string /* value */> Settings = new Dictionary<string, string>(DefaultSettings);

      internal SettingsBin()
      {
         Load();
      }

      private void Load()
      {
         string regexp = "^([A-Za-z0-9_]+?)=([^\\r]+)\\r?$";

         //read file and execute regexp on it
         var matches = Regex.Matches(File.ReadAllText(FilePath), regexp, RegexOptions.Multiline);

         string key = string.Empty;
         string value = string.Empty;
         foreach (Match match in matches)
         {
            if (match.Groups.Count == 3)
            {
               key = match.Groups[1].Value;
               value = match.Groups[2].Value;
               if (Settings.ContainsKey(key))
               {
                  Settings[key] = value;
               }
               else
               {
                  Settings.Add(key, value);
               }
            }
         }
      }

      internal DetailedResult Update(string key, object rawValue)
      {
         if(!Keys.IsValid(key))
         {
            log.Error($"Unknown key: {key}");
            return false;
         }

         //Clean value and add "" around it if needed
         string value = string.Empty;
         if (rawValue is bool b)
         {
            value = b ? "true" : "false";
         }
         else if (rawValue is string s)
         {
            if ("true".Equals(s) || "false".Equals(s))
            {
               //The value is not a string, we just add everything that need to be added
               value = s;
            }
            else
            {
               value = "\"" + s + "\"";
            }
         }
         else if(rawValue is int i)
         {
            value = $"\"{i}\"";
         }
         else
         {
            log.Error($"Cannot update [{key}] since value [{rawValue}] is neither a string, int or a bool");
            return false;
         }

         //See if there is a check for this setting
         var valueUpdatedResult = CheckIfUpdateIsAllowed(key, value);
         if(!valueUpdatedResult)
         {
            return valueUpdatedResult;
         }

         //Update the value itself
         if (Settings.TryGetValue(key, out string oldValue))
         {
            Settings[key] = value;
         }
         else
         {
            Settings.Add(key, value);
         }

         return true;
      }

      private static DetailedResult CheckIfUpdateIsAllowed(string key, string value)
      {
         if(!UpdateCheckingHooks.ContainsKey(key))
         {
            //No check at all
            return true;
         }

         return UpdateCheckingHooks[key].Invoke(value);
      }      

      internal void Save(bool reloadWebServer = true)
      {
         //Rebuild file content
         string content = string.Empty;

         foreach(var setting in Settings)
         {
            string finalValue = GetHookedValueForSave(setting.Key, setting.Value);
            content += setting.Key + "=" + finalValue + Environment.NewLine;
         }

         //Write entire file at once
         File.WriteAllText(FilePath, content);

         if(reloadWebServer)
         {
            ReloadWebServerSettings();
         }
      }

      internal string GetValue(string key)
      {
         if(!Keys.IsValid(key))
         {
            log.Error($"Invalid key {key}");
            return string.Empty;
         }

         if (!Settings.TryGetValue(key, out string value))
         {
            log.Error($"Cannot retrieve value of key {key}");
            return string.Empty;
         }

         return value.Trim('"');
      }

      private static string GetHookedValueForSave(string key, string value)
      {
         if(!SettingsSavingHooks.ContainsKey(key))
         {
            return value;
         }

         return SettingsSavingHooks[key].Invoke(value);
      }

      internal bool IsDefaultValue(string key, string value)
      {
         return DefaultSettings.TryGetValue(key, out var defaultValue) && defaultValue.Equals(value);
      }

      internal static void ReloadWebServerSettings(bool wait = false)
      {
         Thread thread = new Thread(() =>
         {
            try
            {
               //Reload settings cached by the client webserver
               using (WebClient client = new WebClient())
               {
                  client.CachePolicy = new RequestCachePolicy(RequestCacheLevel.BypassCache);
                  client.DownloadString($"http://127.0.0.1:{Product.HTTPPort}/w0j3?settings.bin");
               }
            }
            catch { }
         });

         thread.Start();

         if(wait)
         {
            thread.Join();
         }
      }
   }
}
