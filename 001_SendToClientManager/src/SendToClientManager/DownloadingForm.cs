/*
 * Shows a small topmost window that works through a download list of pipe-separated lines. On a
 * background worker it copies each listed file, or zips each listed folder, to a destination on
 * the client side of the session. The constructor waits for the list file to stop growing, counts
 * its lines and reads AppControl.ini to decide whether source files are deleted after copying.
 * When the form is shown, it asks for a folder if a Custom line exists and then starts the worker.
 * The worker handles the lines in order and deletes the list, and the completion handler closes
 * the window.
 */
using Common.Helpers;
using IniParser;
using IniParser.Parser;
using log4net;
using Microsoft.Win32;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;

namespace SendToClientManager
{
    public partial class DownloadingForm : Form
    {
        internal static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType.Name);
        internal static string title = "Download in progress";
        /// <summary>
        /// Guards the read-modify-write of the progress bar value and the window title in the
        /// progress handler.
        /// </summary>
        internal readonly object lockProgress = new object();
        internal string dlFilePath;
        internal string customPath;
        /// <summary>
        /// Number of lines in the list. It stays 0 when the list is missing or empty, or when
        /// counting fails.
        /// </summary>
        internal int totalLine;
        /// <summary>
        /// Set once a Custom line is found. Together with an empty customPath, it means the folder
        /// dialog produced no folder.
        /// </summary>
        internal bool isCustom;
        /// <summary>
        /// Stays false unless AppControl.ini is read successfully and the setting is exactly "yes".
        /// </summary>
        bool deletefileaftertransfer = false;

        public DownloadingForm(string downloadListFilePath)
        {
            // Init
            InitializeComponent();
            this.SetAppIcon();
            this.Text = title;
            this.dlFilePath = downloadListFilePath;
            // Download list file can be empty if "Desktop" item is selected
            if (File.Exists(dlFilePath) && new FileInfo(dlFilePath).Length != 0 )
            {
                // Wait until download list file is complete
                SendToClientManager.WaitForDownloadList();
                // Count number of file to download
                try 
                {
                    // Counted after the size has settled. For example, three lines give totalLine
                    // 3 and later a 33-point share per line.
                    this.totalLine = File.ReadAllLines(dlFilePath).Count();
                }
                catch (Exception ex)
                {
                    log.Error("An error occured while counting download list file line.");
                    log.Error(ex);
                }

                // Read AppControl.ini
                try 
                {
                    // With no installpath value, the empty default makes this a relative path,
                    // resolved against the working directory.
                    string appControlIniFile = Path.Combine((string)RegRead(@"HKEY_LOCAL_MACHINE\SOFTWARE\RalleTo", "installpath", string.Empty), @"UserDesktop\files\AppControl.ini");
                    FileIniDataParser parser = new FileIniDataParser(new IniDataParser {Configuration = { SkipInvalidLines = true, AssigmentSpacer = ""}});
                    Encoding enc = Encoding.Unicode;
                    IniParser.Model.IniData data = parser.ReadFile(appControlIniFile, enc);
                    // The file is read as UTF-16 first. Zero parsed sections means that encoding
                    // did not fit, so it is reread as UTF-8 before the code gives up.
                    if (data.Sections.Count <= 0) 
                    {
                        enc = Encoding.UTF8;
                        data = parser.ReadFile(appControlIniFile, enc);
                        if (data.Sections.Count <= 0)
                        {
                            throw new Exception("Failed to parse 'AppControl.ini' file");
                        }
                    }

                    // The comparison is case-sensitive, so "Yes" or "YES" leaves deletion off. Any
                    // failure in this block also leaves it off.
                    this.deletefileaftertransfer = "yes".Equals(data["Security"]["filetransfer-servertopc-deletefileaftertransfer"]);
                }
                catch
                {
                    log.Error("An error occured while trying to read AppControl.ini file");
                }
            }
        }

        private void DownloadingForm_Shown(object sender, EventArgs e)
        {
            log.Debug("Showing form");
            // Runs on the UI thread before the worker starts. This way the folder dialog opens
            // from the STA thread, and customPath is set before DoWork reads it.
            CheckAndRefreshCustomPath();
            // Process & progress bar setting
            progressBar.Style = ProgressBarStyle.Continuous;
            // Work asynchronously
            backgroundWorkerCopy.RunWorkerAsync();
        }

        // main - process files to copy or to be copied
        private void backgroundWorkerCopy_DoWork(object sender, DoWorkEventArgs e)
        {
            // No need to create files/folders when asking for custom path and cancel afterwards
            if (isCustom && string.IsNullOrEmpty(customPath))
            {
                // Reached when the list has a Custom line but no folder was chosen. The list is
                // deleted and nothing is copied.
                log.Warn("customPath selected is null, closing window");
                // Delete download list file
                log.Debug("Deleting downloadlist.txt");
                File.Delete(dlFilePath);
            }
            else
            {
                // Calculate progress bar
                try
                {
                    // FileShare.None keeps other readers and writers away from the list while it
                    // is processed.
                    using (FileStream fs = new FileStream(dlFilePath, FileMode.Open, FileAccess.Read, FileShare.None))
                    {
                        StreamReader sr = new StreamReader(fs);
                        var line = string.Empty;
                        // Each line's share of the bar. For example, 3 lines give Round(33.3) =
                        // 33, so the bar ends at 99. With 6 lines each share is 17, for 102 in
                        // total, which the progress handler caps at 100.
                        int progressPerLine = (int)Math.Round((1 / (double)totalLine) * 100);

                        while ((line = sr.ReadLine()) != null)
                        {
                            // Failures within a line are caught inside ProcessDownloadListLine, so
                            // one bad line does not stop the rest.
                            ProcessDownloadListLine(line, progressPerLine);
                        }

                        // Closing the reader also closes fs. That has to happen before the delete
                        // below, because the stream was opened without sharing.
                        sr.Close();

                        // Delete download list file
                        log.Debug("Deleting downloadlist.txt");
                        // The list is deleted only after every line has been handled. An exception
                        // while opening or reading it keeps the file on disk.
                        File.Delete(dlFilePath);
                    }
                }
                catch (Exception ex)
                {
                    log.Error("An error occured while copying file.");
                    log.Error(ex);
                }
            }
        }

        private static string GetTempName()
        {
            // Produces names like "__1234_" followed by 32 hex digits and ".tmp". The process id
            // and a fresh GUID keep repeated and concurrent calls from colliding.
            return string.Format("__{0}_{1:N}.tmp", Process.GetCurrentProcess().Id, Guid.NewGuid());
        }

        private void ProcessDownloadListLine(string line, int purcentProgressPerLine)
        {
            // Starts at this line's share and shrinks by whatever compression progress has already
            // been reported, so the line adds exactly its share in total.
            var remainingProgressionPercentage = purcentProgressPerLine;
            string destinationOnLocal;
            string pathOnRemote;
            string specifiedDestinationPath;
            // A line that cannot be parsed is skipped without reporting its share of progress.
            if (!SendToClientManager.TryParseDownloadListLine(line, out destinationOnLocal, out pathOnRemote, out specifiedDestinationPath))
            {
                log.Error("An error occured while parsing line: " + line);
                return;
            }

            // Define destination depending on destination folder to copy
            var destinationFolder = "";
            switch (destinationOnLocal)
            {
                case "Desktop":
                    // For example, a home folder of "C:\Users\ann\" becomes
                    // "\\tsclient\C\Users\ann\Desktop", the client's C drive as redirected into
                    // the session. An empty home folder gives "\\tsclient\Desktop".
                    destinationFolder = @"\\tsclient\" + SendToClientManager.GetClientHomeFolder().Replace(":", "") + @"Desktop";
                    break;
                case "MyDocuments":
                    destinationFolder = @"\\tsclient\" + SendToClientManager.GetClientHomeFolder().Replace(":", "") + @"Documents";
                    break;
                case "Download":
                    destinationFolder = SendToClientManager.clientWebFolderPath;
                    break;
                case "Custom":
                    // An empty customPath never reaches this case, because DoWork then skips the
                    // whole list.
                    destinationFolder = customPath;
                    break;
                case "Path":
                    destinationFolder = specifiedDestinationPath;
                    break;
                default:
                    log.Debug("Unknown destination parameter: " + destinationOnLocal);
                    break;
            }

            // Error message if specified destination path doesn't exist
            if (!Directory.Exists(destinationFolder))
            {
                // The error is only logged. The copy below is still attempted, and its exception
                // is caught and logged.
                log.Error("Error: destination path doesn't exist." + Environment.NewLine + destinationFolder);
            }

            // Copy depending if it's folder or file
            string tempFile = null;
            try
            {
                if (Directory.Exists(pathOnRemote))
                {
                    // Set destination folder name
                    var folderName = new DirectoryInfo(pathOnRemote).Name;

                    // Compress into 7z in temp file
                    Directory.CreateDirectory(SendToClientManager.tempFilesPath);
                    // The folder is packed into a temp file first and moved to the destination
                    // only once compression has finished.
                    tempFile = Path.Combine(SendToClientManager.tempFilesPath, GetTempName());
                    var compress = new _7zipHelper();
                    var lastZipProgressionPercentage = 0;
                    compress.ProgressChanged += (percent) =>
                    {
                        // Converts 7z's cumulative percentage into this line's bar units and
                        // reports only whole increments. With a share of 33, 7z at 10% gives (10 -
                        // 0) / 100 * 33 = 3.3, reported as 3. At 12% the 2-point gain gives 0.66,
                        // so nothing is reported and the last value stays 10. At 14% the 4-point
                        // gain gives 1.
                        var percentForProgessBar = (int) (((percent - lastZipProgressionPercentage) / 100.0) * purcentProgressPerLine);
                        if (percentForProgessBar > 0)
                        {
                            lastZipProgressionPercentage = percent;
                            backgroundWorkerCopy.ReportProgress(percentForProgessBar, "Compressing folder " + folderName);
                            remainingProgressionPercentage = remainingProgressionPercentage - percentForProgessBar;
                        }
                    };
                    // The default tzip type writes a zip archive even though the temp name ends in
                    // .tmp, which is why the file is renamed to .zip below.
                    compress.Compress(pathOnRemote, tempFile);

                    // Define zip name to follow same naming convention to normal scenario
                    var zipName = folderName + ".zip";

                    // Rename file to right file name and move it to destination folder
                    var destPath = Path.Combine(destinationFolder, zipName);
                    // File.Move does not overwrite, so an existing archive with the same name is
                    // removed first.
                    if (File.Exists(destPath))
                    {
                        File.Delete(destPath);
                    }
                    File.Move(tempFile, destPath);
                }
                else if (File.Exists(pathOnRemote))
                {
                    // Set destination file name
                    var fileName = new FileInfo(pathOnRemote).Name;

                    // Copy file & overwrite current existing file
                    File.Copy(pathOnRemote, Path.Combine(destinationFolder, fileName), true);

                    // Delete original file after copy if "filetransfer-servertopc-deletefileaftertransfer" is set to yes on AppControl.ini
                    if (deletefileaftertransfer)
                    {
                        // Only plain files are removed after copying. Folders sent as archives are
                        // left in place.
                        File.Delete(pathOnRemote);
                    }
                }
                else
                {
                    log.Error("Invalid file path: " + pathOnRemote);
                }
            }
            catch (Exception ex)
            {
                log.Error("An error occured while copying file: ");
                log.Error(ex);
                // An archive that could not be moved to its destination is not left in the temp folder.
                if (tempFile != null)
                    File.Delete(tempFile);
            }
            // Final progress has to be sent if every ProgressChanged from 7z lib is aggregated to be under a 1%
            if (remainingProgressionPercentage > 0)
            {
                // This also runs when the copy failed, so every parsed line advances the bar by
                // its full share. For a plain file, the whole share is reported here.
                backgroundWorkerCopy.ReportProgress(remainingProgressionPercentage);
            }
        }

        private void CheckAndRefreshCustomPath()
        {
            log.Debug("Asking for custom Path");
            try
            {
                using (StreamReader sr = new StreamReader(dlFilePath))
                {
                    var newLine = string.Empty;
                    while ((newLine = sr.ReadLine()) != null)
                    {
                        // Only the first Custom line opens the dialog, and every Custom line then
                        // uses the same chosen folder.
                        if (newLine.Contains("Custom|"))
                        {
                            customPath = SendToClientManager.GetCustomFolderPath();
                            isCustom = true;
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error("An error occured while asking for custom Path");
                log.Error(ex);
                customPath = "";
            }
            log.Debug("Custom Path selected: " + customPath);
        }

        // On each copy complete, refresh progress bar
        private void backgroundWorkerCopy_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            lock (lockProgress)
            {
                // e.ProgressPercentage is an increment, not a position. It is added to the current
                // value and the sum is capped at 100, so 95 plus 17 shows 100.
                progressBar.Value = (progressBar.Value + e.ProgressPercentage) > 100 ? 100 : (progressBar.Value + e.ProgressPercentage);
                // Compression reports pass a message such as "Compressing folder Reports", which
                // gives a title like "Compressing folder Reports (42%)". Other reports fall back
                // to the plain title.
                var message = (e.UserState as string) ?? title;
                this.Text = string.Format("{0} ({1}%)", message, progressBar.Value);
            }
        }
        // When Copy complete, close window
        private void backgroundWorkerCopy_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Runs on the UI thread after DoWork, on every path, including the cancelled-custom one.
            Close();
        }

        static object RegRead(string keyName, string valueName, object defaultValue)
        {
            // Registry.GetValue gives null when the key is missing and the default when only the
            // value is missing, so both cases return defaultValue.
            object o = Registry.GetValue(keyName, valueName, defaultValue);
            if (o == null) 
            {
                o = defaultValue;
            }
            return o;
        }
    }
}
