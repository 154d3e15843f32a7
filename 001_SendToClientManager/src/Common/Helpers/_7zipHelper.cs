/*
 * Runs the bundled 7z.exe as a hidden child process to pack a file or folder into an archive. Its
 * percentage output becomes ProgressChanged events and its error lines become ErrorReceived
 * events. The executable path is resolved once from the product install path, and constructing an
 * instance throws when that file is missing. Compress blocks until 7z exits and returns its exit
 * code without throwing on a nonzero value. Both events fire on the process reader threads, not on
 * the thread that calls Compress.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;

namespace Common.Helpers
{
    class _7zipHelper
    {
        /// <summary>
        /// Each name is written after a dash as the archive type switch, so tzip becomes -tzip.
        /// </summary>
        public enum CompressionType
        {
            tzip,
            t7z,
        }
        /// <summary>
        /// The numeric value becomes the -mx level, so Maximum gives -mx=7.
        /// </summary>
        public enum CompressionLevel
        {
            Store = 0,
            Fastest = 1,
            Fast = 3,
            Normal = 5,
            Maximum = 7,
            Ultra = 9,
        }

        private static string _7zPath;

        /// <summary>
        /// Matches a whole-number percentage such as "45%" at the very start of a trimmed output
        /// line.
        /// </summary>
        private static readonly Regex ProgressRegex = new Regex(@"^(\d+)%", RegexOptions.Compiled);


        public event Action<int> ProgressChanged;
        public event Action<string> ErrorReceived;

        static _7zipHelper()
        {
            _7zPath = Path.Combine(
                Product.InstallPath,
                @"UserDesktop\files\applications\7zip\7z.exe"
            );
        }

        public _7zipHelper()
        {
            if (string.IsNullOrWhiteSpace(_7zPath))
            {
                throw new InvalidOperationException("_7zPath is not defined. Please define it in a separate partial class.");
            }

            if (!File.Exists(_7zPath))
            {
                throw new FileNotFoundException("7zip file not found !");
            }
        }

        /// <exception cref="FileNotFoundException">The source file or folder does not exist.</exception>
        public int Compress(string sourcePath, string destinationPath, CompressionType compressionType=CompressionType.tzip, CompressionLevel compressionLevel=CompressionLevel.Maximum)
        {
            // 7z return codes
            // 0	No error
            // 1	Warning(Non fatal error(s)). For example, one or more files were locked by some other application, so they were not compressed.
            // 2	Fatal error
            // 7	Command line error
            // 8	Not enough memory for operation
            // 255	User stopped the process

            if (!File.Exists(sourcePath) && !Directory.Exists(sourcePath))
            {
                throw new FileNotFoundException("The source file or folder does not exist : " + sourcePath);
            }

            // With the defaults this gives a -tzip -mx=7 -bsp1 "dest" "src". The -bsp1 switch
            // sends progress to standard output, where the handler below reads it.
            string args = string.Format("a -{0} -mx={1} -bsp1 \"{2}\" \"{3}\"", compressionType, (int)compressionLevel, destinationPath, sourcePath);

            var psi = new ProcessStartInfo
            {
                FileName = _7zPath,
                Arguments = args,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                CreateNoWindow = true
            };

            using (var process = new Process
            {
                StartInfo = psi,
                EnableRaisingEvents = true
            })
            {
                process.OutputDataReceived += (s, e) =>
                {
                    if (string.IsNullOrWhiteSpace(e.Data))
                    {
                        return;
                    }

                    // The line is trimmed so that a percentage preceded by spaces still matches
                    // the anchored regex: "  45% 3 + a.txt" yields 45.
                    var line = e.Data.Trim();

                    Match match = ProgressRegex.Match(line);
                    if (match.Success && int.TryParse(match.Groups[1].Value, out int percentage))
                    {
                        ProgressChanged?.Invoke(percentage);
                    }
                };

                process.ErrorDataReceived += (s, e) =>
                {
                    // e.Data is null once the error stream closes, and the empty check filters
                    // that out.
                    var line = e.Data;
                    if (!string.IsNullOrEmpty(line))
                    {
                        ErrorReceived?.Invoke(line);
                    }
                };

                process.Start();
                // Asynchronous reading can begin only after Start. Both streams are drained so
                // that 7z cannot stall on a full pipe.
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();
                // The parameterless WaitForExit also waits for the redirected streams to reach
                // their end, so every progress event has fired before the exit code is returned.
                process.WaitForExit();

                return process.ExitCode;
            }
        }
    }
}
