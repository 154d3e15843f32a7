using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

// The programs under test look for other instances of themselves machine-wide.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Security.Tests
{
    /// <summary>
    /// A stand-in product installation in a temp folder (stubs/install-product.sh), and the
    /// programs started on it under Mono as their user starts them.
    /// </summary>
    internal sealed class ProductInstall : IDisposable
    {
        public static readonly string RepoRoot = FindRepoRoot();

        /// <summary>
        /// The installation that this test process's own registry reads (HKLM through
        /// MONO_REGISTRY_PATH, which Mono reads at the first registry access). Test classes that
        /// call the parts in process touch it before anything else.
        /// </summary>
        public static readonly ProductInstall Machine = CreateMachine();

        static ProductInstall CreateMachine()
        {
            var install = new ProductInstall();
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(install.Dir, "registry"));
            AppDomain.CurrentDomain.ProcessExit += (s, e) => install.Dispose();
            return install;
        }
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "security-" + Guid.NewGuid().ToString("N"));

        public ProductInstall()
        {
            Exec("bash", Quote(Path.Combine(RepoRoot, "stubs", "install-product.sh")) + " " + Quote(Dir));
        }

        public string FilesPath => Path.Combine(Dir, "inst", "UserDesktop", "files");
        public string SessionFolder => Path.Combine(Dir, "wsession", "sendtoclient", "0");
        public string Home => Path.Combine(Dir, "home");
        /// <summary>Where the Explorer view stand-in (stubs/native/user32.c) notes the view modes it is sent.</summary>
        public string ShellViewLog => Path.Combine(Dir, "shellview.log");
        public string Client(string relativePath) => Path.Combine(Dir, "tsclient", relativePath);

        public string Server(string relativePath, string content = null)
        {
            var path = Path.Combine(Dir, "srv", relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            if (content != null)
                File.WriteAllText(path, content);
            return path;
        }

        /// <summary>Starts a program of the test's output folder with the installation as its machine.</summary>
        public Process Start(string exeName, string arguments = "", string culture = null, bool redirect = false)
        {
            var psi = new ProcessStartInfo(Path.Combine(RepoRoot, "stubs", "mono-run.sh"), Quote(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, exeName)) + " " + arguments)
            {
                UseShellExecute = false,
                WorkingDirectory = Dir,
                RedirectStandardOutput = redirect,
                RedirectStandardError = redirect,
            };
            psi.EnvironmentVariables["HOME"] = Home;
            psi.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(Dir, "registry");
            psi.EnvironmentVariables["SHELLVIEW_COMMAND_LOG"] = ShellViewLog;
            if (culture != null)
                psi.EnvironmentVariables["LANG"] = culture;
            return Process.Start(psi);
        }

        public int Run(string exeName, string arguments = "", int timeoutMs = 60000)
        {
            using (var p = Start(exeName, arguments))
            {
                Assert.True(p.WaitForExit(timeoutMs), exeName + " did not end");
                return p.ExitCode;
            }
        }

        /// <summary>Waits for a top-level window whose title matches the pattern (xdotool, on the test's X display).</summary>
        public static string WaitForWindow(string titlePattern, int timeoutMs = 60000)
        {
            var sw = Stopwatch.StartNew();
            do
            {
                var id = Exec("xdotool", "search --name " + Quote(titlePattern), false).Split('\n').FirstOrDefault(l => l.Trim().Length > 0);
                if (id != null)
                    return id.Trim();
                Thread.Sleep(200);
            } while (sw.ElapsedMilliseconds < timeoutMs);
            return null;
        }

        /// <summary>
        /// Presses a key in a window, as its user would, until the window closes (a window just
        /// mapped may not take keys yet).
        /// </summary>
        public static void PressKey(string window, string key, bool untilClosed = true)
        {
            for (int i = 0; i < 10; i++)
            {
                Thread.Sleep(500);
                Exec("xdotool", "key --window " + window + " " + key, false);
                Thread.Sleep(1000);
                if (!untilClosed)
                    return;
                if (Exec("xdotool", "search --name .", false).Split('\n').All(l => l.Trim() != window))
                    return;
            }
        }

        public static string Exec(string file, string arguments, bool check = true)
        {
            var psi = new ProcessStartInfo(file, arguments) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            using (var p = Process.Start(psi))
            {
                var output = p.StandardOutput.ReadToEnd();
                var error = p.StandardError.ReadToEnd();
                p.WaitForExit();
                if (check && p.ExitCode != 0)
                    throw new InvalidOperationException(file + " " + arguments + " failed: " + error);
                return output;
            }
        }

        /// <summary>Ends a program as Windows does at log-off, letting it save what it holds.</summary>
        public static void Terminate(Process process)
        {
            Exec("kill", "-TERM " + process.Id, false);
            Assert.True(process.WaitForExit(20000));
        }

        public static string Quote(string s) => "'" + s.Replace("'", "'\\''") + "'";

        static string FindRepoRoot()
        {
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "Security.sln")))
                dir = dir.Parent;
            return dir.FullName;
        }

        public void Dispose()
        {
            // rm does not follow the installation's symlinks.
            Exec("rm", "-rf " + Quote(Dir), false);
        }
    }
}
