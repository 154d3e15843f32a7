using IniParser.Model;
using IniParser.Parser;
using log4net;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using IniParser;

namespace Api
{
    /// <summary>
    /// Loads, repairs and writes an AutoIt-format ini file; writes are serialized in-process by
    /// writeLock and across processes by a named global mutex.
    /// </summary>
    internal class AppControlIni
    {
        private static readonly ILog log = LogManager.GetLogger("AppControlIni");

        FileIniDataParser parser;
        internal IniData Data;
        // The sections and keys as last read from or written to the file, so that Write can tell
        // what was removed in memory since.
        IniData loadedData;

        /// <summary>
        /// AutoIt's backslash escape handler (EscapeX) operates on quoted substrings only: when the starting
        /// quote is escaped, it looks for the next unescaped quote INSIDE the already-escaped result and can
        /// terminate early, producing malformed values like """"batch""" + """file.bat"""" even though the ""
        /// in cmdline (a doubled-quote escape for AppControl.ini) was correct.
        /// AutoIt/exec.au3_handle_Apps().
        /// AutoIt's backslash-escape handler (EscapeX) uses quotes as substring delimiters and can miscalculate
        /// on already-escaped strings, producing malformed values. To avoid this, we store only the INNERMOST
        /// escaping level (quote-doubled, """"batch""" + """file.bat"""") and wrap the whole value in a
        /// SECOND pair of literal quotes. AutoIt reads: EscapeX -> first char is '"' so treats it as quoted
        /// string -> strips exactly 1 char from each end -> returns """"batch""" + """file.bat"""" (already
        /// correct since the stripped quote was the wrapper, not an internal quote). StringSplit tokenizer
        /// recognizes the outer string as quoted, splitting on the space outside it. While inside the quoted
        /// token, "" is a doubled-quote escape (Windows standard), preserving the inner quote boundaries.
        /// When this is stripped by the Proxy's backslash unescape, the value goes back to the original
        /// innermost form, which cmd.exe /c parses correctly.
        /// See: AutoIt/exec.au3_handle_Apps().
        ///
        /// When writing a cmdline value to AppControl.ini (which AutoIt reads via IniRead):
        /// - Already-escaped values (starting and ending with "") get wrapped in an extra pair of quotes.
        /// - Raw/unescaped values (no leading/trailing quote) are kept as-is.
        /// </summary>
        internal static string EscapeForAutoItIniRead(string value)
        {
            if (string.IsNullOrEmpty(value))
                return value;
            // Only a value both starting and ending with a quote gains one more pair, e.g. "a b"
            // becomes ""a b""; a lone quote character also matches and becomes three quotes.
            if (value.StartsWith("\"") && value.EndsWith("\"") && value.Length >= 2)
                value = "\"" + value + "\"";
            return value;
        }

        /// <summary>
        /// Inverse of <see cref="EscapeForAutoItIniRead"/>. When reading a cmdline value from
        /// AppControl.ini that is wrapped in an extra pair of quotes (double-quoted), strip exactly
        /// one layer so the consumer gets the already-escaped form. Raw values are returned as-is.
        /// </summary>
        internal static string UnescapeForAutoItIniRead(string value)
        {
            if (string.IsNullOrEmpty(value))
                return value;
            // Requires at least two quotes at each end, so "a b" stays as is while ""a b"" loses
            // one layer and becomes "a b".
            if (value.StartsWith("\"\"") && value.EndsWith("\"\"") && value.Length >= 4)
                value = value.Substring(1, value.Length - 2);
            return value;
        }

        /// <summary>
        /// Apply <see cref="UnescapeForAutoItIniRead"/> to every <c>cmdline</c> key after parsing.
        /// The AutoIt-safe format stored in AppControl.ini is a second layer of quotes wrapping an
        /// already-escaped value. Downstream consumers (Api.Test, GetApps, AddApps) compare raw
        /// in-memory strings against the already-escaped form, so we strip the extra layer here once.
        /// </summary>
        private void UnescapeAllCmdLines()
        {
            if (Data == null)
                return;
            foreach (SectionData section in Data.Sections)
            {
                if (section.Keys.ContainsKey("cmdline"))
                    section.Keys["cmdline"] = UnescapeForAutoItIniRead(section.Keys["cmdline"]);
            }
        }

        /// <summary>
        /// Apply <see cref="EscapeForAutoItIniRead"/> to every <c>cmdline</c> key before writing.
        /// The caller provides already-escaped values (from Api.Test C# escaping, GetApps raw ini
        /// data, or AddApps C# escaping). Wrap exactly once so AutoIt reads the innermost escaped
        /// form and cmd.exe parses quotes correctly. Raw/unescaped values are left as-is.
        /// </summary>
        private void EscapeAllCmdLines()
        {
            if (Data == null)
                return;
            foreach (SectionData section in Data.Sections)
            {
                if (section.Keys.ContainsKey("cmdline"))
                    section.Keys["cmdline"] = EscapeForAutoItIniRead(section.Keys["cmdline"]);
            }
        }

        /// <summary>
        /// Normalize semicolon-separated identifier lists (users/groups) to drop duplicates while
        /// preserving the first occurrence order. Case-insensitive comparison so that an entry
        /// differing only in case (e.g. "MELVOVO1\user" vs "melvovo1\user") is collapsed. The ';'
        /// separator is a domain/user constraint and never appears in these identifiers, so
        /// splitting is unambiguous.
        /// </summary>
        private void DeduplicateUsersAndGroups()
        {
            if (Data == null)
                return;
            foreach (SectionData section in Data.Sections)
            {
                if (section.Keys.ContainsKey("users"))
                    section.Keys["users"] = DeduplicateSemicolonList(section.Keys["users"]);
                if (section.Keys.ContainsKey("groups"))
                    section.Keys["groups"] = DeduplicateSemicolonList(section.Keys["groups"]);
            }
        }

        /// <summary>
        /// Splits on ';', drops empty items and keeps the first spelling of each case-insensitive
        /// duplicate, e.g. "a;A;;b" gives "a;b". The kept item has its domain part uppercased.
        /// </summary>
        private static string DeduplicateSemicolonList(string value)
        {
            if (string.IsNullOrEmpty(value))
                return value;
            string[] items = value.Split(';');
            HashSet<string> seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            List<string> result = new List<string>();
            foreach (string item in items)
            {
                if (string.IsNullOrEmpty(item))
                    continue;
                if (seen.Add(item))
                    result.Add(NormalizeDomainCase(item));
            }
            return string.Join(";", result);
        }

        /// <summary>
        /// Normalize the domain prefix of a "DOMAIN\user" assignment to uppercase while preserving the
        /// username exactly as written. This ensures that entries differing only in domain case
        /// (e.g. "melvovo1\user" vs "MELVOVO1\user") are stored identically and that AutoIt's
        /// case-insensitive _GetConnectedUserSID comparison (work/RDP_Functions.au3) never needs to
        /// distinguish between them. If the input contains no backslash, it is returned unchanged.
        /// </summary>
        internal static string NormalizeDomainCase(string domainBackslashUser)
        {
            int idx = domainBackslashUser.IndexOf('\\');
            if (idx < 0)
                return domainBackslashUser;
            return domainBackslashUser.Substring(0, idx).ToUpperInvariant()
                + domainBackslashUser.Substring(idx);
        }

        readonly string _appControlIniFilePath;
        private static readonly object writeLock = new object();
        private const string GlobalMutexName = @"Global\MelvoVo_AppControlIni_Write";

        /// <summary>
        /// Both internal constructors repair duplicate users and groups; only the private path used
        /// by ModifyFile skips that repair.
        /// </summary>
        internal AppControlIni(string testFilePath, bool allowBadlyFormatedFile = false)
            : this(allowBadlyFormatedFile, testFilePath, repairDuplicates: true) { }

        internal AppControlIni(bool allowBadlyFormatedFile = false)
            : this(allowBadlyFormatedFile, Product.AppControlIniFilePath, repairDuplicates: true) { }

        /// <summary>
        /// On a first parse failure the file is renumbered and backed up under writeLock, then
        /// parsed once more; a second failure is logged, shown and rethrown as
        /// InvalidOperationException.
        /// </summary>
        private AppControlIni(bool allowBadlyFormatedFile, string filePath, bool repairDuplicates = false)
        {
            _appControlIniFilePath = filePath;

            try
            {
                ParseFile(allowBadlyFormatedFile);
                UnescapeAllCmdLines();
                if (repairDuplicates)
                    DeduplicateUsersAndGroups();
            }
            catch (Exception) // file may be corrupted
            {
                try
                {
                    // Attempt to backup and clean file.
                    lock (writeLock)
                    {
                        PerformClean(_appControlIniFilePath);
                    }
                    ParseFile(allowBadlyFormatedFile);
                    UnescapeAllCmdLines();
                    if (repairDuplicates)
                        DeduplicateUsersAndGroups();
                }
                catch (Exception ex)
                {
                    log.Error($"Failed to load '{_appControlIniFilePath}'. The file might be corrupted.", ex);
                    ShowError($"Failed to load '{_appControlIniFilePath}'. The file might be corrupted.\r\n\r\n" + ex.Message, Lang.Translate("V15", "ErrorLoadingConfiguration"));
                    throw new InvalidOperationException($"Failed to load '{_appControlIniFilePath}'. The file might be corrupted.", ex);
                }
            }
        }

        private void ParseFile(bool allowBadlyFormatedFile)
        {
            // Inspired from 'IniParser.Examples.HandlingKeysCollection' example project
            // https://github.com/rickyah/ini-parser

            IniDataParser dataParser = new IniDataParser();

            // Allow bad formated file?
            if (allowBadlyFormatedFile)
            {
                // Duplicate keys are joined with a newline and duplicate sections are allowed, so
                // a damaged file still loads instead of throwing.
                dataParser = new ConcatenateDuplicatedKeysIniDataParser();
                ((ConcatenateDuplicatedKeysIniDataParser)dataParser).Configuration.ConcatenateSeparator = "\n";
                dataParser.Configuration.AllowDuplicateSections = true;
            }

            // Skip corrupted/invalid lines.
            dataParser.Configuration.SkipInvalidLines = true;

            // No spaces around the assignment character.
            dataParser.Configuration.AssigmentSpacer = "";

            parser = new FileIniDataParser(dataParser);

            // MelvoVo Remote Access console writes the file using UTF-16LE when utilizing
            // the user interface.
            Encoding encoding = Encoding.Unicode;
            // The file is read as UTF-16LE first; reading finding zero sections triggers a UTF-8
            // retry, and zero sections again is treated as a parse failure.
            Data = parser.ReadFile(_appControlIniFilePath, encoding);

            // When Data sections are empty, it might mean that ini file format is
            // not readable (non-unicode) because edited by third party tools.
            if (Data.Sections.Count <= 0)
            {
                // Try to load as UTF-8 instead of Unicode.
                encoding = Encoding.UTF8;
                Data = parser.ReadFile(_appControlIniFilePath, encoding);
                if (Data.Sections.Count <= 0)
                {
                    throw new Exception("Failed to parse 'AppControl.ini' file");
                }
            }
            loadedData = (IniData)Data.Clone();
        }

        /// <summary>
        /// The action runs even when the 15 second wait times out; acquired then stays false and
        /// the mutex is not released.
        /// </summary>
        private static void WithGlobalMutex(Action action)
        {
            // Cross-process synchronization primitive to serialize writes across processes;
            // the `lock` guards in-process writers only.
            Mutex gmutex = null;
            bool acquired = false;
            try
            {
                gmutex = new Mutex(false, GlobalMutexName);
                try
                {
                    acquired = gmutex.WaitOne(TimeSpan.FromSeconds(15));
                }
                catch (AbandonedMutexException)
                {
                    // Previous holder crashed; we now own it.
                    acquired = true;
                }
                action();
            }
            finally
            {
                // ReleaseMutex is only attempted for an owned mutex, and any error from it is
                // swallowed so Dispose still runs.
                if (acquired && gmutex != null)
                    try
                    {
                        gmutex.ReleaseMutex();
                    }
                    catch { }
                gmutex?.Dispose();
            }
        }

        /// <summary>
        /// Atomic read-modify-write: reloads the file, applies modifier, writes atomically.
        /// Prevents lost updates from stale in-memory reads when concurrent processes
        /// (Web Portal, RemoteApps Explorer, external tools) modify AppControl.ini.
        /// </summary>
        /// <summary>
        /// Production atomic read-modify-write on <see cref="Product.AppControlIniFilePath"/>.
        /// </summary>
        public static AppControlIni Modify(Action<IniData> modifier)
        {
            return ModifyFile(Product.AppControlIniFilePath, modifier);
        }

        /// <summary>
        /// Atomic read-modify-write on an arbitrary AutoIt-format ini file path, bypassing
        /// <see cref="Product.AppControlIniFilePath"/> and its en-dash/x86 fallback, startup cleanup,
        /// and duplicate-key repair (which are specific to AppControl.ini). Used for files such as
        /// <c>Product.UsagePackagesIniFilePath</c> that share the AutoIt ini format but must not be
        /// routed through the AppControl.ini loader/cleanup logic.
        /// </summary>
        public static AppControlIni ModifyFile(string filePath, Action<IniData> modifier)
        {
            // Parses fresh from disk inside writeLock, so the modifier always sees the current
            // file rather than a stale copy held by another instance.
            lock (writeLock)
            {
                AppControlIni ini = new AppControlIni(false, filePath);
                modifier(ini.Data);
                ini.PerformWriteOperationInternal();
                return ini;
            }
        }

        /// <summary>
        /// Reload, change and write all happen under one writeLock, so no other in-process writer
        /// can interleave between the read and the write.
        /// </summary>
        internal void PerformAtomicReadModifyWrite(Action<IniData> modifier)
        {
            lock (writeLock)
            {
                ReloadFileData();
                modifier(Data);
                PerformWriteOperationInternal();
            }
        }

        /// <summary>
        /// Reuses the parser built by ParseFile, so it only works after the constructor parsed the
        /// file at least once.
        /// </summary>
        private void ReloadFileData()
        {
            // MelvoVo Remote Access console writes the file using UTF-16LE.
            Encoding encoding = Encoding.Unicode;
            Data = parser.ReadFile(_appControlIniFilePath, encoding);

            // When Data sections are empty, it might mean that ini file format is
            // not readable (non-unicode) because edited by third party tools.
            if (Data.Sections.Count <= 0)
            {
                // Try to load as UTF-8 instead of Unicode.
                encoding = Encoding.UTF8;
                Data = parser.ReadFile(_appControlIniFilePath, encoding);
                if (Data.Sections.Count <= 0)
                {
                    throw new Exception("Failed to parse 'AppControl.ini' file");
                }
            }
            UnescapeAllCmdLines();
        }

        /// <summary>
        /// The file is written to a .tmp sibling and swapped in with File.Replace, keeping the old
        /// content as .bak; a missing target is simply moved into place.
        /// </summary>
        private void PerformWriteOperationInternal()
        {
            string tempFilePath = _appControlIniFilePath + ".tmp";
            string backupPath = _appControlIniFilePath + ".bak";

            // Escape cmdline keys at the point of disk write so that AutoIt's IniRead + EscapeX
            // cmdline handling always receives the already-escaped form; memory gets the
            // unescaped form back whether or not the write succeeds.
            EscapeAllCmdLines();
            try
            {
                WithGlobalMutex(() =>
                {
                    try
                    {
                        parser.WriteFile(tempFilePath, Data, Encoding.Unicode);
                        if (File.Exists(_appControlIniFilePath))
                            File.Replace(tempFilePath, _appControlIniFilePath, backupPath, true);
                        else
                            File.Move(tempFilePath, _appControlIniFilePath);
                    }
                    finally
                    {
                        // Removes the temp file if the swap failed part way; errors while deleting are
                        // ignored so the original exception propagates.
                        if (File.Exists(tempFilePath))
                            try { File.Delete(tempFilePath); } catch { }
                    }
                });
            }
            finally
            {
                UnescapeAllCmdLines();
            }
            loadedData = (IniData)Data.Clone();
        }

        internal void PerformWriteOperation()
        {
            lock (writeLock)
            {
                PerformWriteOperationInternal();
            }
        }

        private DialogResult ShowError(string message, string title)
        {
            // Any loaded assembly whose name contains "test" switches to console output and an
            // automatic Cancel result instead of a dialog, as no one is there to retry.
            if (AppDomain.CurrentDomain.GetAssemblies().Any(a => a.FullName.ToLowerInvariant().Contains("test")))
            {
                Console.WriteLine($"[ERROR] {title}: {message}");
                return DialogResult.Cancel;
            }
            return MessageBox.Show(
                   message,
                   title,
                   MessageBoxButtons.RetryCancel,
                   MessageBoxIcon.Warning);
        }

        [Obsolete("Use AppControlIni.Modify() instead to ensure thread-safety and prevent lost updates in concurrent scenarios.")]
        internal void Write()
        {
            // Capture the current in-memory changes, reload fresh data, and reapply changes.
            DialogResult res = DialogResult.Retry;

            // Loops until a write succeeds or the user picks Cancel in the error dialog.
            while (res == DialogResult.Retry)
            {
                try
                {
                    lock (writeLock)
                    {
                        // Save current in-memory data snapshot
                        var currentChanges = new Dictionary<string, Dictionary<string, string>>();
                        // Snapshots every key of every in-memory section so they can be laid over
                        // the freshly reloaded file.
                        foreach (var section in Data.Sections)
                        {
                            currentChanges[section.SectionName] = new Dictionary<string, string>();
                            foreach (var key in section.Keys)
                            {
                                currentChanges[section.SectionName][key.KeyName] = key.Value;
                            }
                        }

                        // Reload fresh from disk
                        ReloadFileData();

                        // Reapply our changes to the fresh data
                        foreach (var sectionName in currentChanges.Keys)
                        {
                            if (!Data.Sections.ContainsSection(sectionName))
                            {
                                Data.Sections.AddSection(sectionName);
                            }
                            foreach (var kvp in currentChanges[sectionName])
                            {
                                Data[sectionName][kvp.Key] = kvp.Value;
                            }
                        }

                        // Remove the sections and keys removed in memory since the file was read
                        foreach (var section in loadedData.Sections)
                        {
                            if (!currentChanges.ContainsKey(section.SectionName))
                            {
                                Data.Sections.RemoveSection(section.SectionName);
                                continue;
                            }
                            foreach (var key in section.Keys)
                            {
                                if (!currentChanges[section.SectionName].ContainsKey(key.KeyName))
                                    Data[section.SectionName].RemoveKey(key.KeyName);
                            }
                        }

                        // Write atomically
                        PerformWriteOperationInternal();
                    }
                    res = DialogResult.OK;
                }
                catch (IOException ioEx)
                {
                    // File is open and locked. Prompt the user to retry or cancel.
                    log.Error(Lang.Translate("V15", "ErrorSavingConfiguration"), ioEx);
                    res = ShowError(ioEx.Message, Lang.Translate("V15", "ErrorSavingConfiguration"));
                }
                catch (Exception ex)
                {
                    log.Error(Lang.Translate("V15", "ErrorSavingConfiguration"), ex);
                    res = ShowError(ex.Message, Lang.Translate("V15", "ErrorSavingConfiguration"));
                }
            }
        }

        public static AppControlIni Clean()
        {
            try
            {
                lock (writeLock)
                {
                    PerformClean(Product.AppControlIniFilePath);
                    AppControlIni ini = new AppControlIni(false);
                    ini.RemoveEmptyAndFollowingSections();
                    return ini;
                }
            }
            catch
            {
                return new AppControlIni(false);
            }
        }

        /// <summary>
        /// Renumbers every App section header to [App1], [App2], ... in file order, so duplicate or
        /// gapped section names become unique and consecutive.
        /// </summary>
        internal static void PerformClean(string filePath)
        {
            string tempFilePath = filePath + ".cleaning.tmp";
            string backupPath = filePath + ".clean.bak";
            WithGlobalMutex(() =>
            {
                try
                {
                    // The .v11.backup copy is made only once; later cleans never overwrite it.
                    string originalBackupPath = filePath + ".v11.backup";
                    if (!File.Exists(originalBackupPath))
                        File.Copy(filePath, originalBackupPath);

                    var newini = new StringBuilder();
                    int index = 1;
                    foreach (string line in File.ReadAllLines(filePath))
                    {
                        string newline = line;
                        if (IsAppSectionHeader(newline))
                        {
                            newline = "[App" + index + "]";
                            index++;
                        }
                        newini.AppendLine(newline);
                    }
                    // Write atomically
                    File.WriteAllText(tempFilePath, newini.ToString(), Encoding.Unicode);
                    File.Replace(tempFilePath, filePath, backupPath, true);
                }
                finally
                {
                    if (File.Exists(tempFilePath))
                        try { File.Delete(tempFilePath); } catch { }
                }
            });
        }

        /// <summary>
        /// "[App]" or "[App" and a number "]"; other sections whose names start with App, such as
        /// [AppControl_Data], are not App sections.
        /// </summary>
        private static bool IsAppSectionHeader(string line)
        {
            return System.Text.RegularExpressions.Regex.IsMatch(line, @"^\[App\d*\]");
        }

        internal bool RemoveEmptyAndFollowingSections()
        {
            bool mod = false;
            bool appNameMissing = false;
            // Scans App1 to App1000; from the first missing section or empty appname on, every
            // later App section is removed, e.g. with App1, App3 present, App3 is dropped.
            for (int i = 1; i <= 1000; i++)
            {
                if (!Data.Sections.ContainsSection("App" + i) || !Data["App" + i].ContainsKey("appname") || string.IsNullOrEmpty(Data["App" + i]["appname"].Trim()))
                {
                    appNameMissing = true;
                }
                if (appNameMissing && Data.Sections.ContainsSection("App" + i))
                {
                    Data.Sections.RemoveSection("App" + i);
                    mod = true;
                }
            }
            if (mod)
            {
                PerformWriteOperation();
            }
            return mod;
        }

        internal static List<ApplicationIni> GetAppsGreaterThan(int minApp, string filePath = null)
        {
            List<ApplicationIni> appList = new List<ApplicationIni>();

            if (string.IsNullOrEmpty(filePath))
            {
                filePath = Product.AppControlIniFilePath;
            }

            // The repair-duplicates YES version
            var appIni = new AppControlIni(filePath, true);

            // Keeps only AppN sections with N greater than minApp, ordered numerically so App10
            // follows App9.
            var sections = appIni.Data.Sections
                .Where(sec => sec.SectionName.StartsWith("App") &&
                              int.TryParse(sec.SectionName.Replace("App", ""), out var appNum) &&
                              appNum > minApp)
                .OrderBy(sec => int.Parse(sec.SectionName.Replace("App", "")));

            foreach (var section in sections)
            {
                var item = appIni.Data[section.SectionName];
                appList.Add(new ApplicationIni
                {
                    appname = item["appname"],
                    path = item["path"],
                    startup = item["startup"],
                    cmdline = item["cmdline"],
                    groups = item["groups"],
                    users = item["users"],
                    maximized = item["maximized"],
                    minimized = item["minimized"],
                    hide = item["hide"],
                    all_users = item["all_users"],
                    folder = item["folder"],
                    customiconpath = item["customiconpath"] ?? string.Empty
                });
            }

            return appList;
        }

        public static AppControlIni Reorder(List<string> sectionNamesToMove, int N, int direction)
        {
            PerformReorder(Product.AppControlIniFilePath, sectionNamesToMove, N, direction);
            return new AppControlIni(false);
        }

        /// <summary>
        /// Moves the listed sections as a block before or after section N by rewriting raw lines;
        /// direction -1 places the moved block first, 1 places it after the skipped sections. An
        /// error leaves the file unchanged and reaches the caller.
        /// </summary>
        internal static void PerformReorder(string filePath, List<string> sectionNamesToMove, int N, int direction)
        {
            try
            {
                lock (writeLock)
                {
                    string tempFilePath = filePath + ".reorder.tmp";
                    string backupPath = filePath + ".reorder.bak";
                    WithGlobalMutex(() =>
                    {
                        try
                        {
                            // moveCount is the number of sections to move; the block is emitted once all of
                            // them have been collected.
                            int moveCount = sectionNamesToMove.Count;
                            string[] lines = File.ReadAllLines(filePath);
                            StringBuilder sboutput = new StringBuilder();
                            HashSet<string> sectionsFound = new HashSet<string>();
                            StringBuilder sbmovebefore = new StringBuilder();
                            StringBuilder sbmoveafter = new StringBuilder();

                            int appIndex = 0;
                            bool header = false;
                            bool movebefore = false;
                            bool moveafter = false;
                            bool skip = false;
                            bool isdone = false;

                            foreach (string sLine in lines)
                            {
                                if (IsAppSectionHeader(sLine))
                                {
                                    appIndex++;
                                    header = false;
                                    movebefore = false;
                                    moveafter = false;
                                }

                                if (header || isdone)
                                {
                                    sboutput.AppendLine(sLine);
                                }
                                else if (movebefore)
                                {
                                    sbmovebefore.AppendLine(sLine);
                                }
                                else if (moveafter)
                                {
                                    sbmoveafter.AppendLine(sLine);
                                }
                                else if (appIndex <= 5)
                                {
                                    header = true;
                                    sboutput.AppendLine(sLine);
                                }
                                else
                                {
                                    string sectionName = "App" + appIndex;
                                    // Each section name is taken at most once, even when the file
                                    // contains it twice.
                                    if (sectionNamesToMove.Contains(sectionName) && !sectionsFound.Contains(sectionName))
                                    {
                                        sectionsFound.Add(sectionName);
                                        sbmovebefore.AppendLine(sLine);
                                        movebefore = true;
                                    }
                                    else
                                    {
                                        if (appIndex == N)
                                        {
                                            skip = true;
                                        }
                                        if (skip)
                                        {
                                            if (moveCount.Equals(sectionsFound.Count))
                                            {
                                                if (direction == -1)
                                                {
                                                    sboutput.Append(sbmovebefore);
                                                    sboutput.Append(sbmoveafter);
                                                }
                                                else if (direction == 1)
                                                {
                                                    // Moving down with N itself as the stop line keeps N
                                                    // in place and copies the rest unchanged.
                                                    if (appIndex == N)
                                                    {
                                                        header = true;
                                                        sboutput.AppendLine(sLine);
                                                        continue;
                                                    }
                                                    sboutput.Append(sbmoveafter);
                                                    sboutput.Append(sbmovebefore);
                                                }
                                                sboutput.AppendLine(sLine);
                                                isdone = true;
                                            }
                                            else
                                            {
                                                sbmoveafter.AppendLine(sLine);
                                                moveafter = true;
                                            }
                                        }
                                        else
                                        {
                                            header = true;
                                            sboutput.AppendLine(sLine);
                                        }
                                    }
                                }
                            }

                            // If the stop point was never reached, the collected blocks are appended
                            // at the end in the order chosen by direction.
                            if (!isdone)
                            {
                                if (direction == -1)
                                {
                                    sboutput.Append(sbmovebefore);
                                    sboutput.Append(sbmoveafter);
                                }
                                else if (direction == 1)
                                {
                                    sboutput.Append(sbmoveafter);
                                    sboutput.Append(sbmovebefore);
                                }
                            }

                            // Write atomically
                            File.WriteAllText(tempFilePath, sboutput.ToString(), Encoding.Unicode);
                            File.Replace(tempFilePath, filePath, backupPath, true);
                        }
                        finally
                        {
                            if (File.Exists(tempFilePath))
                                try { File.Delete(tempFilePath); } catch { }
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                log.Error($"Failed to reorder '{filePath}'.", ex);
                throw;
            }
        }
    }
}
