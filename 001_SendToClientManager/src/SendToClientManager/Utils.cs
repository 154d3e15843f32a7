/*
 * Small process, file system and registry helpers. IsRunningInCurrentSession detects another copy
 * of a program in the same Windows session. CopyDir copies a folder tree recursively, overwriting
 * files, and RegDeleteKey removes a registry subtree while swallowing any error.
 */
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.IO;

namespace SendToClientManager

{
    class Utils
    {
        internal static bool IsRunningInCurrentSession(string processName)
        {
            var currentProcess = Process.GetCurrentProcess();
            // GetProcessesByName takes the name without its extension, so
            // "SendToClientManager.exe" becomes "SendToClientManager".
            var runningProcesses = Process.GetProcessesByName(Path.GetFileNameWithoutExtension(processName));
            foreach (Process p in runningProcesses)
            {
                // The current process is skipped, and instances in other sessions do not count.
                if (p.Id != currentProcess.Id && p.SessionId == currentProcess.SessionId)
                    return true;
            }
            return false;
        }

        internal static class CopyDir
        {
            public static void Copy(string sourceDirectory, string targetDirectory)
            {
                DirectoryInfo diSource = new DirectoryInfo(sourceDirectory);
                DirectoryInfo diTarget = new DirectoryInfo(targetDirectory);

                CopyAll(diSource, diTarget);
            }

            public static void CopyAll(DirectoryInfo source, DirectoryInfo target)
            {
                // Creates the target and any missing parent folders. An existing folder is kept.
                Directory.CreateDirectory(target.FullName);

                // Copy each file into the new directory.
                foreach (FileInfo fi in source.GetFiles())
                {
                    // Existing files with the same name are overwritten.
                    fi.CopyTo(Path.Combine(target.FullName, fi.Name), true);
                }

                // Copy each subdirectory using recursion.
                foreach (DirectoryInfo diSourceSubDir in source.GetDirectories())
                {
                    DirectoryInfo nextTargetSubDir =
                        target.CreateSubdirectory(diSourceSubDir.Name);
                    CopyAll(diSourceSubDir, nextTargetSubDir);
                }
            }
        }
        
        internal static void RegDeleteKey(RegistryKey hkey, string keyPath, string keyToDelete)
        {
            try
            {
                // For a missing key, OpenSubKey returns null. That case, a missing subkey and a
                // lack of access all throw, and the empty catch ignores them.
                using (var key = hkey.OpenSubKey(keyPath, true))
                {
                    key.DeleteSubKeyTree(keyToDelete);
                }
            }
            catch { }
        }
    }
}
