/*
 * Holds the per-session paths and helpers used by the download window. Its files live under a
 * folder named after the Windows session id, so each session has its own list, temp folder and
 * client desktop file. It waits for the list file to stop growing and parses its
 * "destination|source[|target]" lines. It also derives the client home folder, asks for a custom
 * folder and removes the context menu registry entries.
 */
using log4net;
using log4net.Config;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace SendToClientManager
{
    static class SendToClientManager
    {
        internal static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType.Name);
        internal static int sessionId = Process.GetCurrentProcess().SessionId;
        /// <summary>
        /// For example, session 2 gives C:\wsession\sendtoclient\2, which holds downloadlist.txt
        /// and a Temp subfolder.
        /// </summary>
        internal static string sessionFolderPath = Path.Combine(@"C:\wsession\sendtoclient", sessionId.ToString());
        internal static string tempFilesPath = Path.Combine(sessionFolderPath, "Temp");
        internal static string downloadListFilePath = Path.Combine(sessionFolderPath, "downloadlist.txt");
        internal static string clientUserDesktopFolderFilePath = Path.Combine(sessionFolderPath, "clientsideUserDesktopFolder.txt");
        internal static string clientWebFolderPath = @"\\tsclient\WebFile";
        /// <summary>
        /// Sits above the per-session folders, so every session sees the same marker.
        /// </summary>
        internal static string uninstalledFilePath = Path.Combine(@"C:\wsession\sendtoclient", "uninstalled");
        /// <summary>
        /// These are the names TryParseDownloadListLine accepts, and each one has a case in
        /// DownloadingForm's destination switch.
        /// </summary>
        internal static List<string> destinations = new List<String> { "Desktop", "MyDocuments", "Download", "Custom", "Path" };
        
        internal static bool isFileDownloadListEmpty()
        {
            // A missing file and a zero-length file both count as empty.
            bool isEmpty = !File.Exists(downloadListFilePath) || new FileInfo(downloadListFilePath).Length == 0;
            if (isEmpty)
                log.Error("Download list file is empty or doesn't exist.");
            return isEmpty;
        }

        internal static void WaitForDownloadList()
        {
            log.Debug("Waiting for list to finish creating!");
            // This read is outside the try, so the list file must exist when the method is called.
            // The form's constructor checks that first.
            var initFileSize = new FileInfo(downloadListFilePath).Length;
            var notFinish = true;
            try
            {
                while (notFinish)
                {
                    // Returns once the size stays the same across one 50 ms sleep, and each growth
                    // restarts the comparison from the new size. Any I/O error ends the wait early
                    // and is only logged.
                    Thread.Sleep(50);
                    var newFileSize = new FileInfo(downloadListFilePath).Length;
                    if (newFileSize == initFileSize)
                    {
                        notFinish = false;
                    }
                    else
                    {
                        initFileSize = newFileSize;
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error("An error occured while waiting for downloadlist file");
                log.Error(ex);
            }
            log.Debug("Finished waiting!");
        }

        internal static string GetClientHomeFolder()
        {
            var userDesktopFolder = "";
            if (File.Exists(clientUserDesktopFolderFilePath))
            {
                try
                {
                    using (StreamReader sr = new StreamReader(clientUserDesktopFolderFilePath))
                    {
                        // Only the first line is used, and an empty file gives "".
                        userDesktopFolder = sr.ReadLine() ?? "";
                    }
                }
                catch (Exception ex)
                {
                    log.Error("An error occured while getting client home folder path file: " + clientUserDesktopFolderFilePath);
                    log.Error(ex);
                }
            }
            else
            {
                log.Error("Error: file not found - path: " + clientUserDesktopFolderFilePath);
            }

            // If the line contains "Desktop", its last seven characters are cut, so
            // "C:\Users\ann\Desktop" gives "C:\Users\ann\". Anything else, including a failed
            // read, gives "".
            return userDesktopFolder.Length >= "Desktop".Length && userDesktopFolder.Contains("Desktop") ? userDesktopFolder.Remove(userDesktopFolder.Length - "Desktop".Length) : "";
        }

        internal static string GetCustomFolderPath()
        {
            var customPath = "";
            // Browsing starts at \\tsclient\, where the client's drives are redirected into the
            // session, and new folders may be created.
            var fbd = new FolderBrowserDialog()
            {
                ShowNewFolderButton = true,
                SelectedPath = @"\\tsclient\",
            };
            // set a form and set topmost on it
            var yourParentForm = new Form
            {
                TopMost = true
            };
            // display it to ensure it becomes the parent window
            yourParentForm.BringToFront();
            // Runs modally. FolderBrowserDialog requires an STA thread, which the form's UI thread
            // provides.
            var result = fbd.ShowDialog(yourParentForm);
            if (result == DialogResult.OK)
            {
                // Cancel or close leaves "", which callers treat as no folder chosen.
                customPath = fbd.SelectedPath;
            }
            fbd.Dispose();
            yourParentForm.Dispose();
            return customPath;
        }

        internal static bool TryParseDownloadListLine(string line, out string destinationOnLocal, out string pathOnRemote, out string specifiedDestinationPath)
        {
            destinationOnLocal= "";
            pathOnRemote= "";
            specifiedDestinationPath= "";
            // Two forms are accepted: "Desktop|D:\a.txt" with two parts, or
            // "Path|D:\a.txt|\\tsclient\C\tmp" with three, where the third part is the target
            // folder.
            var args = line.Split('|');
            if (args.Length < 2 || args.Length > 3)
            {
                log.Error("Invalid number of arguments (" + args.Length + " instead of 2 or 3)  in line: " + line);
                return false;
            }

            // When false is returned after this point, the out values may already hold parts of
            // the line.
            destinationOnLocal = args[0];
            pathOnRemote = args[1];
            if (destinationOnLocal == "Path")
            {
                if(args.Length != 3)
                {
                    log.Error("Invalid number of arguments (" + args.Length + " instead of 3)  in line: " + line);
                    return false;
                }
                specifiedDestinationPath = args[2];
            }
            else if (args.Length != 2)
            {
                log.Error("Invalid number of arguments (" + args.Length + " instead of 2)  in line: " + line);
                return false;
            }

            if (!destinations.Contains(destinationOnLocal))
            {
                log.Error("Invalid destination on local: " + destinationOnLocal);
                return false;
            }

            // The source must exist here. The target folder of a Path line is not checked.
            if (!Directory.Exists(pathOnRemote) && !File.Exists(pathOnRemote))
            {
                log.Error("Path on remote doesn't exist: " + pathOnRemote);
                return false;
            }

            return true;
        }

        internal static void RemoveHKCUKeys()
        {
            // Removes the SendToClient verb for all files (*) and for folders from the current
            // user's class registrations. RegDeleteKey ignores any failure.
            Utils.RegDeleteKey(Registry.CurrentUser, @"Software\Classes\*\shell", "SendToClient");
            Utils.RegDeleteKey(Registry.CurrentUser, @"Software\Classes\Directory\shell", "SendToClient");
        }
    }
}
