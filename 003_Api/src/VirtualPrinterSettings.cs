/*
 * Reads and writes a Unicode INI file in the user's desktop files folder holding the Global
 * section's RunToolOnLogon value. Each instance starts from built-in defaults and merges the file
 * over them, so a missing file or key still yields "No". Writes go through a static setter that
 * takes a named system mutex, reloads the file inside it and writes the whole INI back, so writers
 * sharing that mutex take turns.
 */
using IniParser;
using IniParser.Model;
using log4net;
using System;
using System.IO;
using System.Text;
using System.Threading;

namespace Api
{
    internal class VirtualPrinterSettingsSection
    {
        internal const string Global = "Global";
    }
    internal class VirtualPrinterSettingsKey
    {
        internal const string RunToolOnLogon = "RunToolOnLogon";
  }

    internal class VirtualPrinterSettings
   {
        internal static readonly string DefaultRunToolOnLogon = "No";

        private const string MutexName = "2A48ABFB-A82A-46D6-8716-FCE552CF7A9D";
        private const string SettingsFileName = "vpsettings.ini";

        private static readonly ILog log = LogManager.GetLogger("VirtualPrinterSettings");
        private static string FilePath;
        private FileIniDataParser parser;
        private IniData values;

        /// <summary>
        /// Runs once per process, fixing the path and creating the folder so later reads and writes
        /// can rely on it.
        /// </summary>
        static VirtualPrinterSettings()
        {
            FilePath = Path.Combine(Product.UserDesktopFilesPath, SettingsFileName);
            if (!Directory.Exists(Product.UserDesktopFilesPath)) { Directory.CreateDirectory(Product.UserDesktopFilesPath); }
        }
        internal VirtualPrinterSettings()
        {
            this.parser = new FileIniDataParser();
            this.values = GetDefaultData();
            if (File.Exists(FilePath))
            {
                var readValues = this.parser.ReadFile(FilePath, Encoding.Unicode);
                // Merge lays the file's keys over the defaults, which remain for anything the file
                // lacks.
                this.values.Merge(readValues);
            }
        }

        internal string GetRunToolOnLogon()
        {
            var runToolOnLogon = this.values["Global"]["RunToolOnLogon"];
            // A key present but blank in the file also falls back to "No".
            if (string.IsNullOrEmpty(runToolOnLogon))
            {
                runToolOnLogon = DefaultRunToolOnLogon;
                log.Debug("Issuer value is empty - default value: " + runToolOnLogon);
            }

            return runToolOnLogon;
        }

        internal static void SetRunToolOnLogon(string runToolOnLogon)
        {
            // Null or empty input is ignored and the file is left as it is.
            if (string.IsNullOrEmpty(runToolOnLogon)) { return; }

            using (var mutex = new Mutex(false, MutexName))
            {
                // Waits up to 30 seconds; on timeout nothing is written and only an error is
                // logged.
                if (mutex.WaitOne(TimeSpan.FromSeconds(30), false))
                {
                    try
                    {
                        // Reading inside the lock builds the write on the latest file contents
                        // rather than an older snapshot.
                        var settings = new VirtualPrinterSettings();
                        settings.values["Global"]["RunToolOnLogon"] = runToolOnLogon;
                        settings.parser.WriteFile(FilePath, settings.values, Encoding.Unicode);
                    }
                    catch (Exception ex)
                    {
                        log.Error("An error occured while setting RunToolOnLogon");
                        log.Error(ex);
                    }
                    finally
                    {
                        mutex.ReleaseMutex();
                    }
                }
                else
                {
                    log.Error("Failed to acquire exclusive access to the virtual printer settings file");
                }
            }
        }
        private static IniData GetDefaultData()
        {
            var data = new IniData();
            data.Sections.AddSection("Global");
            data["Global"].AddKey("RunToolOnLogon", DefaultRunToolOnLogon);
            return data;
        }
   }
}
