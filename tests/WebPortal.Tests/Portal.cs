/*
 * Sets up a complete installation per fixture, in a fixed order. An install script writes into a
 * unique temp folder with three free ports. The local API service is then built and started under
 * Mono, and its first output line is awaited. The portal is published and started under Wine, and
 * /healthz is polled until it answers with success. Dispose undoes this in reverse: it interrupts
 * the portal, kills the API process, stops the Wine prefix's server and deletes the folder.
 * Parallelization is disabled for the whole assembly, so fixtures and the tests that rewrite
 * installation files never run at the same time.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WebPortal.Tests
{
    /// <summary>
    /// The web portal published for Windows and started under Wine, once for all tests, on a
    /// stand-in installation (stubs/install-product.sh --wine) in a temp folder; tests call it over
    /// HTTP on 127.0.0.1.
    /// </summary>
    public class Portal : IDisposable
    {
        /// <summary>
        /// This is computed once for the type by walking up from the test output folder.
        /// </summary>
        public static readonly string RepoRoot = FindRepoRoot();
        /// <summary>
        /// The N format gives 32 hex digits with no hyphens, so each fixture instance gets its own
        /// folder.
        /// </summary>
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "webportal-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Each fixture gets its own ports, so the portals of different fixtures do not collide.
        /// </summary>
        public readonly int Port = FreePort();
        public readonly int LocalPort = FreePort();
        public readonly int ApiPort = FreePort();
        public string InstallPath => Path.Combine(Dir, "inst");
        public string WebRoot => Path.Combine(InstallPath, "Clients", "www");
        public string PortalPath => Path.Combine(Dir, "portal");
        /// <summary>
        /// This client follows no redirect and sends no forwarded address or cookies.
        /// </summary>
        public readonly HttpClient Http;
        private readonly Process wine;
        private readonly Process localApi;

        public Portal()
        {
            // The ports reach the install script as environment variables. Run throws on a
            // non-zero exit, which fails the fixture and every test in its collection.
            Run(new[] { "bash", Path.Combine(RepoRoot, "stubs", "install-product.sh"), Dir, "--wine" },
                ("WEBPORTAL_PORT", Port.ToString()), ("WEBPORTAL_LOCAL_PORT", LocalPort.ToString()), ("API_PORT", ApiPort.ToString()));

            // The local API service, another program of the product: its stand-in under Mono on
            // the same installation.
            Run(new[] { "dotnet", "build", Path.Combine(RepoRoot, "stubs", "LocalApiService", "LocalApiService.csproj"), "-c", "Release", "-o", Path.Combine(Dir, "localapi") });
            // HOME and the Mono registry path point inside Dir, so the service's state stays
            // within this fixture's temp folder.
            var api = new ProcessStartInfo(Path.Combine(RepoRoot, "stubs", "mono-run.sh"), new[] { Path.Combine(Dir, "localapi", "LocalApiService.exe") })
            {
                WorkingDirectory = Dir, UseShellExecute = false, RedirectStandardOutput = true,
                Environment = { ["HOME"] = Path.Combine(Dir, "home"), ["MONO_REGISTRY_PATH"] = Path.Combine(Dir, "registry") }
            };
            localApi = Process.Start(api);
            // The constructor blocks until the service writes its first line, and only then
            // publishes and starts the portal.
            localApi.StandardOutput.ReadLine();
            Run(new[] { "dotnet", "publish", Path.Combine(RepoRoot, "004_WebPortal", "WebPortal.csproj"), "-c", "Release", "-o", PortalPath });

            var psi = new ProcessStartInfo("wine", "WebPortal.exe") { WorkingDirectory = PortalPath, UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            // Settings comes after WineEnvironment, so a setting with the same name overrides it.
            // Being virtual, it picks up a subclass's override even though it is read in this
            // constructor.
            foreach (var (name, value) in WineEnvironment.Concat(Settings))
                psi.Environment[name] = value;
            // Wine opens no window, so none is in the way of the Mono tests' window searches.
            psi.Environment.Remove("DISPLAY");
            wine = Process.Start(psi);
            // Empty handlers with asynchronous reads keep draining both redirected pipes, so the
            // portal does not stall on a full pipe.
            wine.OutputDataReceived += (s, e) => { };
            wine.ErrorDataReceived += (s, e) => { };
            wine.BeginOutputReadLine();
            wine.BeginErrorReadLine();

            Http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }) { BaseAddress = new Uri($"http://127.0.0.1:{Port}") };
            var sw = Stopwatch.StartNew();
            while (true)
            {
                try
                {
                    // Result blocks, and a refused connection surfaces as an AggregateException.
                    if (Http.GetAsync("/healthz").Result.IsSuccessStatusCode)
                        break;
                }
                catch (AggregateException) when (sw.Elapsed < TimeSpan.FromMinutes(3) && !wine.HasExited) { }
                Thread.Sleep(1000);
            }
        }

        /// <summary>
        /// The prefix of the stand-in installation. .NET's write-xor-execute code mapping is turned
        /// off: the runtime crashes with it under Wine.
        /// </summary>
        public (string, string)[] WineEnvironment => new[] { ("WINEPREFIX", Path.Combine(Dir, "wine")), ("WINEDEBUG", "-all"), ("DOTNET_EnableWriteXorExecute", "0") };

        /// <summary>Configuration of the portal (environment variables), beyond its appsettings.json.</summary>
        protected virtual (string, string)[] Settings => Array.Empty<(string, string)>();

        public string PortalLog => File.ReadAllText(Path.Combine(PortalPath, "logs", "WebPortal.log"));

        public string Run(string[] command, params (string, string)[] environment)
        {
            // The argument-list overload passes each element as its own argument, with no shell
            // quoting.
            var psi = new ProcessStartInfo(command[0], command.Skip(1)) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            foreach (var (name, value) in environment)
                psi.Environment[name] = value;
            psi.Environment.Remove("DISPLAY");
            using var p = Process.Start(psi);
            // stderr is read asynchronously while stdout is read to the end, so neither pipe can
            // fill up and block the child.
            var error = p.StandardError.ReadToEndAsync();
            var output = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            if (p.ExitCode != 0)
                throw new InvalidOperationException($"{string.Join(" ", command)} failed: {output} {error.Result}");
            return output;
        }

        public virtual void Dispose()
        {
            // The portal ends on Ctrl+C.
            Process.Start("kill", $"-INT {wine.Id}").WaitForExit();
            // After 30 seconds without exit, the whole process tree is killed.
            if (!wine.WaitForExit(30000))
                wine.Kill(true);
            localApi.Kill();
            // wineserver -k, given the same prefix, ends whatever Wine processes remain there
            // before the folder is removed.
            Process.Start(new ProcessStartInfo("wineserver", "-k") { Environment = { ["WINEPREFIX"] = Path.Combine(Dir, "wine") } }).WaitForExit();
            Process.Start("rm", new[] { "-rf", Dir }).WaitForExit();
        }

        protected static int FreePort()
        {
            // Port 0 lets the system choose a free loopback port. The listener is stopped at once
            // so that the portal can bind it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        static string FindRepoRoot()
        {
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            // Each pass moves to the parent folder until one holds Security.sln.
            while (!File.Exists(Path.Combine(dir.FullName, "Security.sln")))
                dir = dir.Parent;
            return dir.FullName;
        }
    }

    /// <summary>
    /// The name matches the Collection attribute on AppPortalTests, which ties that class to one
    /// shared Portal.
    /// </summary>
    [CollectionDefinition(nameof(Portal))]
    public class PortalCollection : ICollectionFixture<Portal> { }
}
