/*
 * Loads, holds and saves the product's configurable settings. GetAll walks every category. An
 * advanced category builds one Setting per entry in settingslist.ini, then overwrites each default
 * with the value found in the entry's store. Depending on the entry's type, that store is
 * AppControl.ini, the registry, the log configuration, the lockout settings, the virtual printer
 * settings or the settings bin. Every other category returns a single TextSetting holding a whole
 * file as Base64 of its UTF-16 text. Write sends a setting's Value back to the same store.
 * SettingConverter rebuilds the right subclass from JSON by ObjType.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Net.NetworkInformation;
using System.Windows.Forms;
using Microsoft.Win32;
using Newtonsoft.Json;
using IniParser;
using IniParser.Model;
using IniParser.Parser;
using log4net;
using Common.Types;
using System.Linq;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using System.Security.AccessControl;
using System.Security.Principal;

namespace Api
{
    /// <summary>
    /// Deserializing to Setting goes through SettingConverter, which picks the concrete subclass
    /// from ObjType.
    /// </summary>
    [JsonConverter(typeof(SettingConverter))]
    public abstract class Setting
    {
        public const string LogsCategory = "Logs";

        private static readonly ILog log = LogManager.GetLogger("Setting");
        /// <summary>
        /// Looked up beside the running assembly, not under Product.InstallPath.
        /// </summary>
        private static readonly string SettingsListIniPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "settingslist.ini");

        /// <summary>
        /// Each subclass decides which strings it accepts, and loading keeps a stored value only
        /// when this returns true.
        /// </summary>
        public abstract bool IsValidValue(string value);

        public int ObjType { get; set; } // The object type. This is used to know how to deserialize the json object.
        public string Name { get; set; } // The name of the setting (must be unique).
        public string Type { get; set; } // The storage type of the setting (AppControl, Registry, Other...).
        public string Section { get; set; } // The ini file section of the setting.
        public string DefaultValue { get; set; } // The default value of the setting.
        public bool existsInFile { get; set; } // Whether this setting was found in the store it is read from.
        /// <summary>
        /// Read-only view of existsInFile; loading and Write set the lower-case property directly.
        /// </summary>
        public bool ExistsInFile { get { return existsInFile; } }
        public string Value { get; set; } // The current value of the setting.
        public string Key { get; set; } // For AppControl setting, this is the ini file key. For Registry setting, this identifies the registry entry.
        /// <summary>
        /// Both texts are looked up in the SettingsDefs translations by Name plus a suffix, and
        /// Description also replaces %PRODUCT% with Product.Name.
        /// </summary>
        public string Title { get { return Lang.Translate("SettingsDefs", Name + "--title"); } } // The title of the setting
        public string Description { get { return Lang.Translate("SettingsDefs", Name + "--description").Replace("%PRODUCT%", Product.Name); } }

        protected Setting() { }

        // Get all settings for current configuration.
        public static List<Setting> GetAll()
        {
            var settings = new List<Setting>();

            // Categories are visited in AllCategories order, with the advanced ones first, and the
            // result keeps that grouping.
            foreach (string category in Categories.AllCategories)
            {
                List<Setting> settingsInCategory = null;

                try
                {
                    // Because category comes from AllCategories, the second test holds for every
                    // category that isn't advanced. Those categories go to
                    // GetAllInOtherCategories, which returns null for anything outside
                    // OtherCategories.
                    if (Categories.AdvancedCategories.Contains(category))
                        settingsInCategory = GetAllInAdvancedCategories(category);
                    else if (Categories.AllCategories.Contains(category))
                        settingsInCategory = GetAllInOtherCategories(category);
                }
                catch (Exception ex)
                {
                    // An error occured reading settings on current category, or a setting file was removed/corrupted.
                    // This shouldn't be the case, but just skip setting retrieval and log it.
                    log.Error("An error occured while retrieving settings of category " + category, ex);
                }

                // A null result from either helper means the category adds nothing.
                if (settingsInCategory != null)
                    settings.AddRange(settingsInCategory);
            }

            return settings;
        }

        // Get all settings in advanced categories.
        public static List<Setting> GetAllInAdvancedCategories(string category)
        {
            var settings = new List<Setting>();

            // Parse the list of settings
            var ini = new FileIniDataParser(new IniDataParser()).ReadFile(SettingsListIniPath, Encoding.UTF8);

            // Check if the requested category is valid
            if (!ini.Sections.ContainsSection(category))
                throw new ArgumentException("Unknown settings category '" + category + "'");

            // Fill 'settings' with the information obtained from 'settingslist.ini'
            foreach (KeyData keyData in ini.Sections[category])
            {
                // A key name splits into two or three parts: "T>S>K" gives Type T, Section S and
                // Key K, while "T>K" gives Type T, no Section and Key K.
                string[] setting = keyData.KeyName.Split('>'); // Type_Section>Key
                // The value is comma-separated: data[0] is the setting type, data[1] the default,
                // and data[2], for choices only, the '|'-separated options. An entry with too few
                // parts throws IndexOutOfRangeException, and a default containing a comma is cut
                // off at that comma.
                string[] data = keyData.Value.Split(',');
                string settingType = data[0];
                string localizedDescription = data[1].Replace("%PRODUCT%", Product.DisplayName);
                Setting obj = null;
                switch (settingType)
                {
                    // Only the two choice types read data[2]; the other types take no option list.
                    case "Choice": obj = new ChoiceSetting(data[2].Split('|')); break;
                    case "ChoiceWithCustom": obj = new ChoiceWithCustomSetting(data[2].Split('|')); break;
                    case "Text": obj = new TextSetting(); break;
                    case "HexadecimalColorCode": obj = new HexadecimalColorCodeSetting(); break;
                    case "PositiveInteger": obj = new PositiveIntegerSetting(); break;
                    default: throw new ArgumentException("Unknown setting type '" + settingType + "'");
                }
                // Name is the whole key name, so it is unique within the section. Value starts as
                // the default, and existsInFile starts as false until a store supplies a valid
                // value.
                obj.Name = keyData.KeyName;
                obj.Type = setting[0];
                obj.Section = setting.Length > 2 ? setting[1] : null;
                obj.Key = setting.Length > 2 ? setting[2] : setting[1];
                obj.DefaultValue = localizedDescription;
                obj.Value = localizedDescription;
                obj.existsInFile = false;
                settings.Add(obj);
            }

            // Remove settings that are not supported on this system
            if (OsVersion.Current.Major < 10)
                settings.RemoveAll(s => s.Key == "DisablePerUserServices");

            // Fill setting values using appropriate system (read values and replace settings defaults with custom file settings)
            List<string> settingTypes = new List<string>();
            // Collects each store type once, so every store is opened a single time however many
            // settings use it.
            foreach (var setting in settings)
                if (!settingTypes.Contains(setting.Type))
                    settingTypes.Add(setting.Type);
            foreach (var settingType in settingTypes)
            {
                // Fill setting values using configs in AppControl.ini
                if (settingType == "AppControl")
                {
                    // The parser skips invalid lines and uses no spacer around '='.
                    var appControlDataParser = new FileIniDataParser(new IniDataParser { Configuration = { SkipInvalidLines = true, AssigmentSpacer = "" } });
                    // The file is read as UTF-16 first. If that finds no sections, it is read
                    // again as UTF-8, and if neither finds sections the whole category fails.
                    var appControlEncoding = Encoding.Unicode;
                    var appControlFileData = appControlDataParser.ReadFile(Product.AppControlIniFilePath, appControlEncoding);
                    if (appControlFileData.Sections.Count <= 0)
                    {
                        appControlEncoding = Encoding.UTF8;
                        appControlFileData = appControlDataParser.ReadFile(Product.AppControlIniFilePath, appControlEncoding);
                        if (appControlFileData.Sections.Count <= 0)
                            throw new Exception("Failed to parse 'AppControl.ini' file");
                    }
                    foreach (var setting in settings)
                        if (setting.Type == settingType)
                        {
                            // A missing value, or one that IsValidValue rejects, keeps the list
                            // default and leaves existsInFile false.
                            var value = appControlFileData[setting.Section][setting.Key];
                            if (value != null && setting.IsValidValue(value))
                            {
                                setting.existsInFile = true;
                                setting.Value = value;
                            }
                        }
                }
                // Fill setting values using settings that are in Windows Registry
                else if (settingType == "Registry")
                {
                    foreach (var setting in settings) if (setting.Type == settingType)
                        {
                            // An empty rv keeps the list default. foundKey stays true for the
                            // string reads, so any valid rv there marks the setting present; the
                            // DWORD cases clear foundKey when the -99 fallback comes back.
                            string rv = "";
                            var foundKey = true;
                            switch (setting.Key)
                            {
                                // The stored pin is never returned. A set pin reads as a fixed
                                // mask, and no pin leaves rv empty, so the default stays and the
                                // setting counts as absent.
                                case "AdminToolPinCode":
                                    if (!string.IsNullOrEmpty(Product.PinCode)) // Replace with dummy text to increase pin code security
                                    {
                                        rv = "****";
                                    }
                                    break;
                                case "UseRDSRole":
                                    // The DWORD is turned into text, so 1 reads as "1", the same
                                    // form that Write compares against.
                                    rv = ((int)Product.RegRead("HKEY_LOCAL_MACHINE\\SOFTWARE\\RalleTo", "idcc", 0)).ToString();
                                    break;
                                case "OpenPrintJobInNewTab":
                                    rv = (string)Product.RegRead("HKEY_LOCAL_MACHINE\\SOFTWARE\\RalleTo", "OpenPrintJobInNewTab", "no");
                                    break;
                                case "AutoPrintFromWebSession":
                                    rv = (string)Product.RegRead("HKEY_LOCAL_MACHINE\\SOFTWARE\\RalleTo", "AutoPrintFromWebSession", "no");
                                    break;
                                case "UniversalPrinterExtendedCharsSupportEnabled":
                                    rv = (string)Product.RegRead("HKEY_LOCAL_MACHINE\\SOFTWARE\\RalleTo", "UniversalPrinterExtendedCharsSupportEnabled", "no");
                                    break;
                                case "UniversalPrinterMaxAllowedJobsDriver":
                                    rv = (string)Product.RegRead("HKEY_LOCAL_MACHINE\\SOFTWARE\\Softland\\novaPDF 11", "MaxAllowedJobsDriver", "100");
                                    break;
                                case "UniversalPrinterMaxAllowedJobsPrinter":
                                    rv = (string)Product.RegRead("HKEY_LOCAL_MACHINE\\SOFTWARE\\Softland\\novaPDF 11", "MaxAllowedJobsPrinter", "40");
                                    break;
                                case "UniversalPrinterMaxTimeWaitStartJob":
                                    rv = (string)Product.RegRead("HKEY_LOCAL_MACHINE\\SOFTWARE\\Softland\\novaPDF 11", "MaxTimeWaitStartJob", "300000");
                                    break;
                                // frame interval value: 0x0000000F (15) - 15ms => 66+ fps
                                // missing value (-99) - remove key to restore
                                case "Enable60FpsFrameRate":
                                    var frameInterval = (int)Product.RegRead("HKEY_LOCAL_MACHINE\\SYSTEM\\CurrentControlSet\\Control\\Terminal Server\\WinStations", "DWMFRAMEINTERVAL", -99);
                                    // Values 1 to 15 mean yes: 15 gives "yes", while 16 or 0 give
                                    // "no". The -99 fallback also gives "no" but clears foundKey,
                                    // so Value changes while existsInFile stays false.
                                    rv = (frameInterval > 0 && frameInterval <= 15) ? "yes" : "no";
                                    foundKey = (frameInterval != -99);
                                    break;
                                // DWORD enabled, T->F, F->T
                                case "DisableCpuFairShare":
                                    var cpuFairShare = (int)Product.RegRead("HKEY_LOCAL_MACHINE\\SYSTEM\\CurrentControlSet\\Control\\Session Manager\\Quota System", "EnableCpuQuota", -99);
                                    // The registry value enables fair share, while the setting
                                    // disables it, so 0 reads as "yes" and 1 or any other value
                                    // reads as "no". The disk and network cases below follow the
                                    // same rule.
                                    rv = cpuFairShare == 0 ? "yes" : "no";
                                    foundKey = (cpuFairShare != -99);
                                    break;
                                case "DisableDiskFairShare":
                                    var diskFairShare = (int)Product.RegRead("HKEY_LOCAL_MACHINE\\SYSTEM\\CurrentControlSet\\Services\\TSFairShare\\Disk", "EnableFairShare", -99);
                                    rv = diskFairShare == 0 ? "yes" : "no";
                                    foundKey = (diskFairShare != -99);
                                    break;
                                case "DisableNetworkFairShare":
                                    var networkFairShare = (int)Product.RegRead("HKEY_LOCAL_MACHINE\\SYSTEM\\CurrentControlSet\\Services\\TSFairShare\\NetFS", "EnableFairShare", -99);
                                    rv = networkFairShare == 0 ? "yes" : "no";
                                    foundKey = (networkFairShare != -99);
                                    break;
                                case "DisablePerUserServices":
                                    // 0x00000004    Start automatically disabled
                                    // 0x00000003    Start Manually
                                    var cdpUserSvc = (int)Product.RegRead("HKEY_LOCAL_MACHINE\\SYSTEM\\CurrentControlSet\\Services\\CDPUserSvc", "Start", -99);
                                    // Only CDPUserSvc is checked here, although Write changes
                                    // eight services. A Start value of 4 reads as "yes"; 3 or any
                                    // other value reads as "no".
                                    rv = cdpUserSvc.Equals(4) ? "yes" : "no";
                                    foundKey = (cdpUserSvc != -99);
                                    break;
                                case "ImproveTcpLatency":
                                    // This case has no -99 fallback, so any valid answer marks the
                                    // setting present.
                                    rv = IsTcpLatencyImproved() ? "yes" : "no";
                                    break;
                                // 0x00000004 - Service automatic disabled
                                // 0x00000002 - Service start automatically
                                case "DisableSysMainService":
                                    var sysmainStart = (int)Product.RegRead(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services\SysMain", "Start", -99);
                                    // A Start value of 4 reads as "yes". Any other value reads as
                                    // "no", including 2, which is what Write stores for "no".
                                    rv = sysmainStart.Equals(4) ? "yes" : "no";
                                    foundKey = (sysmainStart != -99);
                                    break;
                                // if 0x00000001 - Power Throttling - off 
                                case "DisablePowerThrottling":
                                    var powerThrottling = (int)Product.RegRead("HKEY_LOCAL_MACHINE\\SYSTEM\\CurrentControlSet\\Control\\Power\\PowerThrottling", "PowerThrottlingOff", -99);
                                    // Only a PowerThrottlingOff value of 1 reads as "yes".
                                    rv = powerThrottling.Equals(1) ? "yes" : "no";
                                    foundKey = (powerThrottling != -99);
                                    break;
                            }

                            if (!string.IsNullOrEmpty(rv) && setting.IsValidValue(rv))
                            {
                                setting.Value = rv;
                                if (foundKey)
                                    setting.existsInFile = true;
                            }
                        }
                }
                // Fill setting values using the log configuration
                else if (settingType == LogsCategory)
                {
                    foreach (var setting in settings) if (setting.Type == settingType)
                        {
                            // Each Logs setting's Key names the logger whose level is read, and an
                            // empty level keeps the default.
                            var configValue = LogConfiguration.GetLogLevel(setting.Key);
                            if (!string.IsNullOrEmpty(configValue) && setting.IsValidValue(configValue))
                            {
                                setting.existsInFile = true;
                                setting.Value = configValue;
                            }
                        }
                }
                // Fill setting values using the lockout settings
                else if (settingType == "Lockout")
                {
                    // Loaded once for all lockout settings, then indexed by each setting's own
                    // Section and Key.
                    LockoutSettings lockoutSettings = LockoutSettings.Load();
                    foreach (var setting in settings) if (setting.Type == settingType)
                        {
                            string value = lockoutSettings.Values[setting.Section][setting.Key];
                            if (value != null && setting.IsValidValue(value))
                            {
                                setting.existsInFile = true;
                                setting.Value = value;
                            }
                        }
                }
                else if (settingType == "vpsettings")
                {
                    VirtualPrinterSettings vps = new VirtualPrinterSettings();
                    foreach (var setting in settings)
                        if (setting.Type == settingType)
                        {
                            // Every vpsettings setting receives the same RunToolOnLogon value,
                            // whatever its Key, and Write stores the value back only for Key
                            // RunToolOnLogon.
                            string value = vps.GetRunToolOnLogon();
                            if (value != null && setting.IsValidValue(value))
                            {
                                setting.existsInFile = true;
                                setting.Value = value;
                            }
                        }
                }
                // Fill setting values using the settings binary file.
                else if (settingType == "SettingsBin")
                {
                    // Here existsInFile means the stored value differs from the bin's default, not
                    // merely that the value is present.
                    SettingsBin settingsBin = new SettingsBin();
                    foreach (var setting in settings) if (setting.Type == settingType)
                        {
                            var cws = setting as ChoiceWithCustomSetting;
                            if (cws != null)
                            {
                                var value = settingsBin.GetValue(setting.Key);
                                cws.existsInFile = !settingsBin.IsDefaultValue(cws.Key, value);
                                // CustomValue is cleared first, so a yes or no value never keeps a
                                // stale custom text.
                                cws.CustomValue = string.Empty;
                                // The bin values "true" and "false" map to yes and no. Anything
                                // else becomes "custom" with the raw value in CustomValue; for
                                // example, "42" gives Value custom and CustomValue 42.
                                switch (value)
                                {
                                    case "true": cws.Value = "yes"; break;
                                    case "false": cws.Value = "no"; break;
                                    default:
                                        cws.Value = "custom";
                                        cws.CustomValue = value;
                                        break;
                                }
                            }
                        }
                    foreach (var setting in settings) if (setting.Type == settingType)
                        {
                            var cs = setting as ChoiceSetting;
                            if (cs != null)
                            {
                                var value = settingsBin.GetValue(setting.Key);
                                cs.existsInFile = !settingsBin.IsDefaultValue(cs.Key, value);
                                // Values other than "true" and "false" leave Value at the list
                                // default.
                                switch (value)
                                {
                                    case "true": cs.Value = "yes"; break;
                                    case "false": cs.Value = "no"; break;
                                }
                            }
                        }
                }
            }

            return settings;
        }

        // Get all settings in other categories
        public static List<Setting> GetAllInOtherCategories(string category)
        {
            // Returns null, not an empty list, for a category outside OtherCategories or a
            // category whose file doesn't exist; GetAll treats both cases alike.
            if (!Categories.OtherCategories.Contains(category))
                return null;

            var settings = new List<Setting>();

            string pathOnDisk = null;
            if (!Categories.TryGetOtherFilePath(category, out pathOnDisk))
                return null;

            try
            {
                // .js files are read as UTF-8 and other files as UTF-16. The text is always
                // re-encoded as UTF-16 before Base64, so every category arrives in one form and
                // Write reverses it.
                var encodingToRead = pathOnDisk.EndsWith(".js") ? Encoding.UTF8 : Encoding.Unicode;
                var fileContents = File.ReadAllText(pathOnDisk, encodingToRead);
                var base64Encoded = Convert.ToBase64String(Encoding.Unicode.GetBytes(fileContents));
                // An empty file gives an empty Base64 string, so the result is an empty list
                // rather than null.
                if (!string.IsNullOrEmpty(base64Encoded))
                {
                    // Name holds the category, which Write later uses to find the file again.
                    var settingObject = new TextSetting() { Name = category, Type = "Other", Value = base64Encoded };
                    settings.Add(settingObject);
                }
            }
            catch (Exception ex)
            {
                // Error while encoding file. Skip and log
                log.Error("An error occured while reading/encoding file " + pathOnDisk, ex);
                return null;
            }

            return settings;
        }

        // Save current setting to disk. Returns true if success, false otherwise.
        public DetailedResult Write()
        {
            if (Type == "AppControl")
            {
                // Update value and write config in AppControl.ini
                try
                {
                    // The change is made inside the delegate passed to Modify, and only an
                    // IOException becomes false.
                    AppControlIni.Modify(delegate(IniData data)
                    {
                        data[Section][Key] = Value;
                    });
                }
                catch (IOException)
                {
                    return false;
                }
            }
            else if (Type == "Registry")
            {
                // Update value and write Windows Registry key
                switch (Key)
                {
                    case "AdminToolPinCode":
                        // A non-empty pin is replaced in Value itself by its hash, so after Write
                        // this object holds the hash, not the entered pin; an empty pin is stored
                        // as empty.
                        if (!string.IsNullOrEmpty(Value))
                        {
                            Value = Cryptography.GetHash(Value);
                        }
                        // The hashes key is passed to SecureKeyPathForAdmins before the value is
                        // written into it.
                        Product.SecureKeyPathForAdmins("SOFTWARE\\RalleTo\\hashes");
                        Product.RegWrite(@"HKEY_LOCAL_MACHINE\SOFTWARE\RalleTo\hashes", "admp", Value, RegistryValueKind.String);
                        break;
                    case "UseRDSRole":
                        // Only the exact string "1" enables the role; any other Value writes 0.
                        Product.RegWrite(@"HKEY_LOCAL_MACHINE\SOFTWARE\RalleTo", "idcc", Value == "1" ? 1 : 0, RegistryValueKind.DWord);
                        break;
                    case "OpenPrintJobInNewTab":
                        Product.RegWrite(@"HKEY_LOCAL_MACHINE\SOFTWARE\RalleTo", "OpenPrintJobInNewTab", Value, RegistryValueKind.String);
                        break;
                    case "AutoPrintFromWebSession":
                        Product.RegWrite(@"HKEY_LOCAL_MACHINE\SOFTWARE\RalleTo", "AutoPrintFromWebSession", Value, RegistryValueKind.String);
                        break;
                    case "UniversalPrinterExtendedCharsSupportEnabled":
                        Product.RegWrite(@"HKEY_LOCAL_MACHINE\SOFTWARE\RalleTo", "UniversalPrinterExtendedCharsSupportEnabled", Value, RegistryValueKind.String);
                        break;
                    case "UniversalPrinterMaxAllowedJobsDriver":
                        Product.RegWrite(@"HKEY_LOCAL_MACHINE\SOFTWARE\Softland\novaPDF 11", "MaxAllowedJobsDriver", Value, RegistryValueKind.String);
                        break;
                    case "UniversalPrinterMaxAllowedJobsPrinter":
                        Product.RegWrite(@"HKEY_LOCAL_MACHINE\SOFTWARE\Softland\novaPDF 11", "MaxAllowedJobsPrinter", Value, RegistryValueKind.String);
                        break;
                    case "UniversalPrinterMaxTimeWaitStartJob":
                        Product.RegWrite(@"HKEY_LOCAL_MACHINE\SOFTWARE\Softland\novaPDF 11", "MaxTimeWaitStartJob", Value, RegistryValueKind.String);
                        break;
                    case "Enable60FpsFrameRate":
                        // Yes writes an interval of 15. Anything else deletes the value, which the
                        // loader then reports as absent through the -99 fallback.
                        if (Value == "yes")
                            Product.RegWrite(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Control\Terminal Server\WinStations", "DWMFRAMEINTERVAL", 15, RegistryValueKind.DWord);
                        else
                            Product.RegDelete(Registry.LocalMachine, @"SYSTEM\CurrentControlSet\Control\Terminal Server\WinStations", "DWMFRAMEINTERVAL");
                        break;
                    case "DisableCpuFairShare":
                        // Yes writes 0 to turn the quota off, and anything else writes 1, the
                        // inverse of the mapping used when loading. The disk and network cases
                        // follow the same rule.
                        if (Value == "yes")
                            Product.RegWrite(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Control\Session Manager\Quota System", "EnableCpuQuota", 0, RegistryValueKind.DWord);
                        else
                            Product.RegWrite(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Control\Session Manager\Quota System", "EnableCpuQuota", 1, RegistryValueKind.DWord);
                        break;
                    case "DisableDiskFairShare":
                        if (Value == "yes")
                            Product.RegWrite(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services\TSFairShare\Disk", "EnableFairShare", 0, RegistryValueKind.DWord);
                        else
                            Product.RegWrite(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services\TSFairShare\Disk", "EnableFairShare", 1, RegistryValueKind.DWord);
                        break;
                    case "DisableNetworkFairShare":
                        if (Value == "yes")
                            Product.RegWrite(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services\TSFairShare\NetFS", "EnableFairShare", 0, RegistryValueKind.DWord);
                        else
                            Product.RegWrite(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services\TSFairShare\NetFS", "EnableFairShare", 1, RegistryValueKind.DWord);
                        break;
                    case "DisablePerUserServices":
                        // Yes sets Start to 4 and UserServiceFlags to 0 on eight services.
                        // Anything else sets Start to 3 and deletes UserServiceFlags. Only
                        // CDPUserSvc is read back when loading.
                        if (Value == "yes")
                        {
                            Product.RegWrite(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services\CDPUserSvc", "Start", 4, RegistryValueKind.DWord);
                            Product.RegWrite(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services\OneSyncSvc", "Start", 4, RegistryValueKind.DWord);
                            Product.RegWrite(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services\PimIndexMaintenanceSvc", "Start", 4, RegistryValueKind.DWord);
                            Product.RegWrite(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services\UnistoreSvc", "Start", 4, RegistryValueKind.DWord);
                            Product.RegWrite(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services\UserDataSvc", "Start", 4, RegistryValueKind.DWord);
                            Product.RegWrite(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services\WpnUserService", "Start", 4, RegistryValueKind.DWord);
                            Product.RegWrite(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services\xboxgip", "Start", 4, RegistryValueKind.DWord);
                            Product.RegWrite(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services\XblGameSave", "Start", 4, RegistryValueKind.DWord);
                            Product.RegWrite(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services\CDPUserSvc", "UserServiceFlags", 0, RegistryValueKind.DWord);
                            Product.RegWrite(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services\OneSyncSvc", "UserServiceFlags", 0, RegistryValueKind.DWord);
                            Product.RegWrite(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services\PimIndexMaintenanceSvc", "UserServiceFlags", 0, RegistryValueKind.DWord);
                            Product.RegWrite(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services\UnistoreSvc", "UserServiceFlags", 0, RegistryValueKind.DWord);
                            Product.RegWrite(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services\UserDataSvc", "UserServiceFlags", 0, RegistryValueKind.DWord);
                            Product.RegWrite(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services\WpnUserService", "UserServiceFlags", 0, RegistryValueKind.DWord);
                            Product.RegWrite(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services\xboxgip", "UserServiceFlags", 0, RegistryValueKind.DWord);
                            Product.RegWrite(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services\XblGameSave", "UserServiceFlags", 0, RegistryValueKind.DWord);
                        }
                        else
                        {
                            Product.RegWrite(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services\CDPUserSvc", "Start", 3, RegistryValueKind.DWord);
                            Product.RegWrite(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services\OneSyncSvc", "Start", 3, RegistryValueKind.DWord);
                            Product.RegWrite(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services\PimIndexMaintenanceSvc", "Start", 3, RegistryValueKind.DWord);
                            Product.RegWrite(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services\UnistoreSvc", "Start", 3, RegistryValueKind.DWord);
                            Product.RegWrite(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services\UserDataSvc", "Start", 3, RegistryValueKind.DWord);
                            Product.RegWrite(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services\WpnUserService", "Start", 3, RegistryValueKind.DWord);
                            Product.RegWrite(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services\xboxgip", "Start", 3, RegistryValueKind.DWord);
                            Product.RegWrite(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services\XblGameSave", "Start", 3, RegistryValueKind.DWord);
                            Product.RegDelete(Registry.LocalMachine, @"SYSTEM\CurrentControlSet\Services\CDPUserSvc", "UserServiceFlags");
                            Product.RegDelete(Registry.LocalMachine, @"SYSTEM\CurrentControlSet\Services\OneSyncSvc", "UserServiceFlags");
                            Product.RegDelete(Registry.LocalMachine, @"SYSTEM\CurrentControlSet\Services\PimIndexMaintenanceSvc", "UserServiceFlags");
                            Product.RegDelete(Registry.LocalMachine, @"SYSTEM\CurrentControlSet\Services\UnistoreSvc", "UserServiceFlags");
                            Product.RegDelete(Registry.LocalMachine, @"SYSTEM\CurrentControlSet\Services\UserDataSvc", "UserServiceFlags");
                            Product.RegDelete(Registry.LocalMachine, @"SYSTEM\CurrentControlSet\Services\WpnUserService", "UserServiceFlags");
                            Product.RegDelete(Registry.LocalMachine, @"SYSTEM\CurrentControlSet\Services\xboxgip", "UserServiceFlags");
                            Product.RegDelete(Registry.LocalMachine, @"SYSTEM\CurrentControlSet\Services\XblGameSave", "UserServiceFlags");
                        }
                        break;
                    case "ImproveTcpLatency":
                        // Both branches act on every adapter that has a unicast address, the same
                        // set the loading check inspects.
                        if (Value == "yes")
                            EnableTcpLatencyImprovement();
                        else
                            DisableTcpLatencyImprovement();
                        break;
                    case "DisableSysMainService":
                        // Yes writes a Start value of 4; anything else writes 2, which reads back
                        // as "no".
                        if (Value == "yes")
                            Product.RegWrite(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services\SysMain", "Start", 4, RegistryValueKind.DWord);
                        else
                            Product.RegWrite(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services\SysMain", "Start", 2, RegistryValueKind.DWord);
                        break;
                    case "DisablePowerThrottling":
                        // Yes writes 1 and anything else writes 0, matching the loader, which
                        // treats only 1 as "yes".
                        if (Value == "yes")
                            Product.RegWrite(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Control\Power\PowerThrottling", "PowerThrottlingOff", 1, RegistryValueKind.DWord);
                        else
                            Product.RegWrite(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Control\Power\PowerThrottling", "PowerThrottlingOff", 0, RegistryValueKind.DWord);
                        break;
                }
            }
            else if (Type == LogsCategory)
            {
                // Key names the logger, and Value is the level to set.
                LogConfiguration.SetLogLevel(Key, Value);
            }
            else if (Type == "Lockout")
            {
                // The lockout settings are reloaded, so only this one entry changes before the
                // whole set is saved.
                LockoutSettings lockoutSettings = LockoutSettings.Load();
                lockoutSettings.Values[Section][Key] = Value;
                lockoutSettings.Save();
            }
            else if (Type == "Other")
            {
                // Open settings file with correct encoding, convert from base64 and write settings
                if (string.IsNullOrEmpty(Value))
                {
                    return false;
                }

                // Get encoded config file path on disk
                string pathOnDisk = null;
                // Uses the write lookup, so the file need not exist yet; an unknown Name returns
                // false.
                if (!Categories.TryGetOtherFilePathForWrite(Name, out pathOnDisk))
                {
                    return false;
                }

                // Write base64 setting to disk
                try
                {
                    // Value must be Base64 of UTF-16 text, as GetAllInOtherCategories produced it.
                    // Bad Base64 throws FormatException, which the catch below turns into false.
                    // The text is then written as UTF-8 for .js paths and as UTF-16 otherwise,
                    // matching how it was read.
                    var bytes = Convert.FromBase64String(Value);
                    var encodingToWrite = pathOnDisk.EndsWith(".js") ? Encoding.UTF8 : Encoding.Unicode;
                    File.WriteAllText(pathOnDisk, Encoding.Unicode.GetString(bytes), encodingToWrite);
                }
                catch (Exception ex)
                {
                    // Log and return false
                    log.Error("An error occured while writing Ini type setting named " + Name, ex);
                    return false;
                }
            }
            else if (Type == "vpsettings")
            {
                // Other vpsettings keys are accepted and ignored.
                if (Key == "RunToolOnLogon")
                {
                    VirtualPrinterSettings.SetRunToolOnLogon(Value);
                }
            }
            else if (Type == "SettingsBin")
            {
                var settingsBin = new SettingsBin();

                var settingWithCustom = this as ChoiceWithCustomSetting;
                if (settingWithCustom != null)
                {
                    // Yes, no and custom map to "true", "false" and CustomValue. Any other Value
                    // keeps the current stored value, which skips the update below.
                    var curValue = settingsBin.GetValue(Key);
                    var newValue = curValue;
                    switch (settingWithCustom.Value)
                    {
                        case "yes": newValue = "true"; break;
                        case "no": newValue = "false"; break;
                        case "custom": newValue = settingWithCustom.CustomValue; break;
                    }
                    // existsInFile is recomputed against the bin default even when nothing is
                    // written.
                    existsInFile = !settingsBin.IsDefaultValue(Key, newValue);
                    // The bin is written only for a non-empty value that differs from the stored
                    // one, and a failed Update returns its result before Save runs.
                    if (!string.IsNullOrEmpty(newValue) && !curValue.Equals(newValue))
                    {
                        var res = settingsBin.Update(Key, newValue);
                        if (!res) return res;
                        settingsBin.Save(true);
                    }
                }
                else
                {
                    // Same mapping without the custom case; unlike the branch above, existsInFile
                    // is left as it was.
                    var setting = this as ChoiceSetting;
                    if (setting != null)
                    {
                        var curValue = settingsBin.GetValue(Key);
                        var newValue = curValue;
                        switch (setting.Value)
                        {
                            case "yes": newValue = "true"; break;
                            case "no": newValue = "false"; break;
                        }
                        if (!string.IsNullOrEmpty(newValue) && !curValue.Equals(newValue))
                        {
                            var res = settingsBin.Update(Key, newValue);
                            if (!res) return res;
                            settingsBin.Save(true);
                        }
                    }
                }
            }

            return true;
        }

        // NETWORK METHODS

        private static bool IsTcpLatencyImproved()
        {
            foreach (var nic in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (nic.GetIPProperties().UnicastAddresses.Count == 0)
                    continue; // skip adapters that lack an assigned IP
                var path = @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services\Tcpip\Parameters\Interfaces\" + nic.Id;
                var tcpNoDelay = (int)Product.RegRead(path, "TCPNoDelay", 0);
                var tcpAckFrequency = (int)Product.RegRead(path, "TcpAckFrequency", 0);
                if (tcpNoDelay != 1 || tcpAckFrequency != 1)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Writes both DWORDs as 1 for the same adapters the check inspects, so a later read
        /// reports yes unless the set of adapters changes.
        /// </summary>
        private static void EnableTcpLatencyImprovement()
        {
            foreach (var nic in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (nic.GetIPProperties().UnicastAddresses.Count == 0)
                    continue;
                var path = @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services\Tcpip\Parameters\Interfaces\" + nic.Id;
                Product.RegWrite(path, "TCPNoDelay", 1, RegistryValueKind.DWord);
                Product.RegWrite(path, "TcpAckFrequency", 1, RegistryValueKind.DWord);
            }
        }

        /// <summary>
        /// Deletes both values instead of writing 0, so the check then reads the 0 fallback and
        /// reports no. This path is relative and rooted through Registry.LocalMachine, unlike the
        /// full paths given to RegWrite.
        /// </summary>
        private static void DisableTcpLatencyImprovement()
        {
            foreach (var nic in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (nic.GetIPProperties().UnicastAddresses.Count == 0)
                    continue;
                var path = @"SYSTEM\CurrentControlSet\Services\Tcpip\Parameters\Interfaces\" + nic.Id;
                Product.RegDelete(Registry.LocalMachine, path, "TCPNoDelay");
                Product.RegDelete(Registry.LocalMachine, path, "TcpAckFrequency");
            }
        }
    }

    /// <summary>
    /// Static fields initialize in textual order, so AllCategories must stay below the two lists it
    /// joins, or Concat would receive null.
    /// </summary>
    internal class Categories
    {
        internal static readonly List<string> AdvancedCategories = new List<string>() { "Product", "Security", "Session", "Lockout", "Performance", "UniversalPrinter", "ContextualMenu", "VirtualPrinter", "Logs" };
        internal static readonly List<string> OtherCategories = new List<string>() { "FloatingPanel", "ApplicationPanel", "Taskbar", "FileTransfer", "FileTypesOpenedOnClient", "Color", "SettingsJS", "RemoteApp2JS" };
        internal static readonly List<string> AllCategories = AdvancedCategories.Concat(OtherCategories).ToList<string>();

        /// <summary>
        /// Same lookup as TryGetOtherFilePathForWrite, but it also returns false, with an empty
        /// path, when the file doesn't exist.
        /// </summary>
        internal static bool TryGetOtherFilePath(string category, out string iniFilePath)
        {
            if (!TryGetOtherFilePathForWrite(category, out iniFilePath))
            {
                return false;
            }
            if (!File.Exists(iniFilePath))
            {
                iniFilePath = string.Empty;
                return false;
            }
            return true;
        }

        internal static bool TryGetOtherFilePathForWrite(string category, out string iniFilePath)
        {
            // An unknown category leaves the path empty, so the method returns false.
            iniFilePath = string.Empty;
            switch (category)
            {
                case "FloatingPanel":
                    // The first three files sit one directory above UserDesktopFilesPath and the
                    // next three inside it, while the two scripts live under WebRootPath.
                    iniFilePath = Path.Combine(Product.UserDesktopFilesPath, @"..\floatingpanel.ini");
                    break;
                case "ApplicationPanel":
                    iniFilePath = Path.Combine(Product.UserDesktopFilesPath, @"..\ApplicationPanel.ini");
                    break;
                case "Taskbar":
                    iniFilePath = Path.Combine(Product.UserDesktopFilesPath, @"..\taskbar.ini");
                    break;
                case "FileTransfer":
                    iniFilePath = Path.Combine(Product.UserDesktopFilesPath, @"filetransfer.ini");
                    break;
                case "FileTypesOpenedOnClient":
                    iniFilePath = Path.Combine(Product.UserDesktopFilesPath, @"FileTypesOpenedOnClient.ini");
                    break;
                case "Color":
                    iniFilePath = Path.Combine(Product.UserDesktopFilesPath, @"color.ini");
                    break;
                case "SettingsJS":
                    iniFilePath = Path.Combine(Product.WebRootPath, @"software\html5\settings.js");
                    break;
                case "RemoteApp2JS":
                    iniFilePath = Path.Combine(Product.WebRootPath, @"software\remoteapp2.js");
                    break;
            }
            return !string.IsNullOrEmpty(iniFilePath);
        }
    }

    /// <summary>
    /// Returning null for concrete Setting subclasses keeps the JsonConverter attribute on Setting
    /// from applying to them. The nested deserialization in SettingConverter.ReadJson then fills
    /// the subclass normally instead of calling back into the converter. Other types resolve as
    /// usual.
    /// </summary>
    public class BaseSpecifiedConcreteClassConverter : DefaultContractResolver
    {
        protected override JsonConverter ResolveContractConverter(Type objectType)
        {
            if (typeof(Setting).IsAssignableFrom(objectType) && !objectType.IsAbstract)
            {
                return null;
            }
            return base.ResolveContractConverter(objectType);
        }
    }

    public class SettingConverter : JsonConverter
    {
        /// <summary>
        /// One shared settings instance, used only by ReadJson for those nested calls.
        /// </summary>
        static JsonSerializerSettings SpecifiedSubclassConversion = new JsonSerializerSettings { ContractResolver = new BaseSpecifiedConcreteClassConverter() };

        public override bool CanConvert(Type objectType)
        {
            return (objectType == typeof(Setting));
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // Loads the object once and turns it back into text for the typed call. ObjType picks
            // the subclass, and an unknown value falls back to TextSetting.
            JObject jo = JObject.Load(reader);
            
            switch (jo["ObjType"].Value<int>())
            {
                case (int)Common.Enums.SettingType.Choice:
                    return JsonConvert.DeserializeObject<ChoiceSetting>(jo.ToString(), SpecifiedSubclassConversion);
                case (int)Common.Enums.SettingType.ChoiceWithCustom:
                    return JsonConvert.DeserializeObject<ChoiceWithCustomSetting>(jo.ToString(), SpecifiedSubclassConversion);
                case (int)Common.Enums.SettingType.HexadecimalColorCode:
                    return JsonConvert.DeserializeObject<HexadecimalColorCodeSetting>(jo.ToString(), SpecifiedSubclassConversion);
                case (int)Common.Enums.SettingType.PositiveInteger:
                    return JsonConvert.DeserializeObject<PositiveIntegerSetting>(jo.ToString(), SpecifiedSubclassConversion);
                case (int)Common.Enums.SettingType.Text:
                    return JsonConvert.DeserializeObject<TextSetting>(jo.ToString(), SpecifiedSubclassConversion);
                default:
                    return JsonConvert.DeserializeObject<TextSetting>(jo.ToString(), SpecifiedSubclassConversion);
            }
        }

        /// <summary>
        /// With CanWrite false, Json.NET serializes settings with its default writer, so WriteJson
        /// is not called.
        /// </summary>
        public override bool CanWrite { get { return false; } }

        public override void WriteJson(
            JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Captures a setting's Value and, for ChoiceWithCustomSetting only, its CustomValue, so two
    /// settings can be compared by what they hold; for any other subclass CustomValue stays empty.
    /// </summary>
    public class SettingValue
    {
        public string Value { get; set; }
        public string CustomValue { get; set; } = string.Empty;

        public SettingValue(Setting setting)
        {
            Value = setting.Value;
            if (setting is ChoiceWithCustomSetting cs)
            {
                CustomValue = cs.CustomValue;
            }
        }

        /// <summary>
        /// Compares both strings ordinally; this overload takes a SettingValue and doesn't override
        /// object.Equals.
        /// </summary>
        public bool Equals(SettingValue settingValue)
        {
            return Value == settingValue.Value && CustomValue == settingValue.CustomValue;
        }

        /// <summary>
        /// Lets a Setting be passed wherever a SettingValue is expected. Each conversion makes a
        /// new snapshot, so later changes to the setting don't show in it.
        /// </summary>
        public static implicit operator SettingValue(Setting setting)
        {
            return new SettingValue(setting);
        }
    }
}
