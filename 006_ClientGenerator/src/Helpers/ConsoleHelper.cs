using System;
using System.IO;
using System.Runtime.InteropServices;

namespace ClientGenerator.Helpers
{
    /// <summary>
    /// Console output of this windowed program (a WinExe starts without a console on Windows).
    /// </summary>
    internal static class ConsoleHelper
    {
        private const int ATTACH_PARENT_PROCESS = -1;

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool AttachConsole(int dwProcessId);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool AllocConsole();

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool FreeConsole();

        private static bool attached;

        /// <summary>
        /// Writes to the console of the shell that started the program, or to a new one. Elsewhere
        /// than on Windows the program keeps the terminal it was started from.
        /// </summary>
        internal static void EnsureConsole()
        {
            if (Environment.OSVersion.Platform != PlatformID.Win32NT || attached)
                return;

            attached = AttachConsole(ATTACH_PARENT_PROCESS) || AllocConsole();
            if (attached)
            {
                Console.SetOut(new StreamWriter(Console.OpenStandardOutput()) { AutoFlush = true });
                Console.SetError(new StreamWriter(Console.OpenStandardError()) { AutoFlush = true });
            }
        }

        /// <summary>
        /// Lets the console go before the program ends, leaving it to the shell it belongs to.
        /// </summary>
        internal static void ReleasePrompt()
        {
            if (!attached)
                return;

            FreeConsole();
            attached = false;
        }
    }
}
