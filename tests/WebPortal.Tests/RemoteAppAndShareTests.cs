/*
 * Exercises four portal features over HTTP against the shared Portal fixture: serving the
 * RemoteApp client setup, storing and returning RemoteApp configurations, extracting an
 * executable's icon, and the phone-to-desktop file share. The tests use two clients. portal.Http
 * goes to the public port, and the local client goes to portal.LocalPort, where some endpoints
 * answer that the public port refuses. BuildExe compiles a do-nothing Windows program with MinGW
 * so that tests can feed the portal real version and icon resources. The tests write into the
 * fixture's web root and build folders, so anything they leave there is seen by every test in the
 * Portal collection.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace WebPortal.Tests
{
    /// <summary>RemoteApp, icon and phone-to-session jobs, over HTTP against the portal under Wine.</summary>
    [Collection(nameof(Portal))]
    public class RemoteAppAndShareTests
    {
        /// <summary>
        /// Fixture shared by the whole Portal collection; it supplies the web root, ports, log,
        /// Wine paths and the Run helper.
        /// </summary>
        private readonly Portal portal;
        /// <summary>
        /// Redirects are not followed, so a 3xx answer from the local port stays visible as its own
        /// status code instead of being replaced by the target page.
        /// </summary>
        private readonly HttpClient local;

        public RemoteAppAndShareTests(Portal portal)
        {
            this.portal = portal;
            // The portal's port for this machine's own programs, under the name "localhost".
            local = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }) { BaseAddress = new Uri($"http://localhost:{portal.LocalPort}") };
        }

        /// <summary>A Windows program built with MinGW whose resources are the given resource script.</summary>
        string BuildExe(string name, string resources)
        {
            // Each program name gets its own build folder. Two tests that both build "setup" reuse
            // the same folder and overwrite its files.
            var dir = Path.Combine(portal.Dir, "build-" + name);
            Directory.CreateDirectory(dir);
            // The program does nothing when run; the tests only need its linked resources.
            File.WriteAllText(Path.Combine(dir, "main.c"), "int main(void) { return 0; }\n");
            File.WriteAllText(Path.Combine(dir, "res.rc"), resources);
            // windres turns the resource script into a COFF object file. That file must exist
            // before gcc links it into the executable on the next step.
            portal.Run(new[] { "x86_64-w64-mingw32-windres", Path.Combine(dir, "res.rc"), "-O", "coff", "-o", Path.Combine(dir, "res.o") });
            var exe = Path.Combine(dir, name + ".exe");
            portal.Run(new[] { "x86_64-w64-mingw32-gcc", "-o", exe, Path.Combine(dir, "main.c"), Path.Combine(dir, "res.o") });
            return exe;
        }

        const string Version2 = "1 VERSIONINFO FILEVERSION 2,0,0,0 PRODUCTVERSION 2,0,0,0\nBEGIN\n BLOCK \"StringFileInfo\"\n BEGIN\n  BLOCK \"040904b0\"\n  BEGIN\n   VALUE \"FileVersion\", \"2.0.0.0\"\n  END\n END\n BLOCK \"VarFileInfo\"\n BEGIN\n  VALUE \"Translation\", 0x409, 1200\n END\nEND\n";

        [Fact]
        public async Task TheRemoteAppClientSetupIsServedAndMarkedInstalled()
        {
            var setup = Path.Combine(portal.WebRoot, "RemoteAppClient", "Setup-RemoteAppClient.exe");
            // The overwrite flag is set because both RemoteApp tests copy a setup to this same
            // path.
            File.Copy(BuildExe("setup", Version2), setup, true);

            // The folder path is requested with no file name, yet the answer must be the setup's
            // exact bytes.
            var response = await portal.Http.GetAsync("/RemoteAppClient");

            Assert.Equal(File.ReadAllBytes(setup), await response.Content.ReadAsByteArrayAsync());
            // The response also has to set a cookie whose value begins with
            // remoteappplugin=installed.
            Assert.Contains(response.Headers.GetValues("Set-Cookie"), c => c.StartsWith("remoteappplugin=installed"));
        }

        [Fact]
        public async Task ARemoteAppConfigurationIsStoredWithTheTokenAndGivenBackToUpToDatePlugins()
        {
            File.Copy(BuildExe("setup", Version2), Path.Combine(portal.WebRoot, "RemoteAppClient", "Setup-RemoteAppClient.exe"), true);
            // The same body, configuration "-server srv -port 3389" for id 0a1b2c, is posted
            // twice: first with a wrong token, then with the accepted one.
            var payload = new StringContent("{\"Configuration\":\"-server srv -port 3389\",\"Id\":\"0a1b2c\"}", Encoding.UTF8, "application/json");

            var refused = new HttpRequestMessage(HttpMethod.Post, "/RemoteApp") { Content = payload, Headers = { { "X-Auth-Token", "wrong" } } };
            Assert.Equal(HttpStatusCode.Unauthorized, (await portal.Http.SendAsync(refused)).StatusCode);
            // The refused post must not have stored anything, so a plugin at the current version
            // still gets KO for this id.
            Assert.Equal("KO", await portal.Http.GetStringAsync("/RemoteApp?v=2.0.0.0&id=0a1b2c"));

            var stored = new HttpRequestMessage(HttpMethod.Post, "/RemoteApp") { Content = payload, Headers = { { "X-Auth-Token", "AUTH_TOKEN_PLACEHOLDER" } } };
            // With the accepted X-Auth-Token the portal stores the configuration and answers OK.
            Assert.Equal("OK", await (await portal.Http.SendAsync(stored)).Content.ReadAsStringAsync());

            Assert.Equal("-server srv -port 3389", await portal.Http.GetStringAsync("/RemoteApp?v=2.0.0.0&id=0a1b2c"));
            Assert.Equal("UPDATE_REQUIRED", await portal.Http.GetStringAsync("/RemoteApp?v=1.5.0.0&id=0a1b2c"));
            // With noupdate=2 the outdated plugin is answered anyway, and the answer contains a
            // -custommessage option about the newer plugin. Only containment is checked, so other
            // text may come before or after it.
            Assert.Contains("-custommessage \"A newer version of the RemoteApp plugin is available.\"", await portal.Http.GetStringAsync("/RemoteApp?v=1.5.0.0&id=0a1b2c&noupdate=2"));
        }

        [Fact]
        public async Task TheIconOfAnExecutableIsSavedAmongTheApplicationIconsForLocalCallersOnly()
        {
            // Builds an executable whose only resource is icon 1, taken from the repository's
            // blank.ico file.
            var exe = BuildExe("notepad2", $"1 ICON \"{Path.Combine(Portal.RepoRoot, "001_SendToClientManager", "src", "SendToClientManager", "Resources", "blank.ico")}\"\n");
            // The path is sent as Wine sees it: Wine's Z: drive maps to the Unix root, so
            // "/tmp/x/a.exe" becomes "Z:\tmp\x\a.exe".
            var form = new FormUrlEncodedContent(new Dictionary<string, string> { ["exeFilePath"] = "Z:" + exe.Replace('/', '\\') });
            // The icon is expected in the top-menu image folder, named after the executable with
            // an .ico extension.
            var icon = Path.Combine(portal.WebRoot, "software", "html5", "imgs", "topmenu", "notepad2.ico");

            // Through the public port the extraction is Forbidden and no icon file is written.
            Assert.Equal(HttpStatusCode.Forbidden, (await portal.Http.PostAsync("/ExtractIcon", form)).StatusCode);
            Assert.False(File.Exists(icon));
            var badPath = new FormUrlEncodedContent(new Dictionary<string, string> { ["exeFilePath"] = "notepad2.exe" });
            // Even on the local port, a bare file name with no drive or folder is answered
            // BadRequest.
            Assert.Equal(HttpStatusCode.BadRequest, (await local.PostAsync("/ExtractIcon", badPath)).StatusCode);

            Assert.Equal(HttpStatusCode.OK, (await local.PostAsync("/ExtractIcon", form)).StatusCode);
            var bytes = File.ReadAllBytes(icon);
            // ICO header in little-endian form: two reserved zero bytes, type 1 (icon), then an
            // image count of 1.
            Assert.Equal(new byte[] { 0, 0, 1, 0, 1, 0 }, bytes.Take(6));
            // Image data starts at offset 22, which is the 6-byte header plus one 16-byte
            // directory entry. The stored image must be PNG-encoded.
            Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, bytes.Skip(22).Take(4));
        }

        [Fact]
        public async Task APhoneSharesAFileIntoTheSessionUsersDesktopThroughTheQrCodeLink()
        {
            // Asks the local port for a secure id for session 1. The answer is a JSON string, so
            // its surrounding quotes are trimmed before it is parsed as a GUID.
            var ssid = (await (await local.PostAsync("/Session/GenerateSecureId", new StringContent("{\"SessionId\":1}", Encoding.UTF8, "application/json"))).Content.ReadAsStringAsync()).Trim('"');
            Assert.True(Guid.TryParse(ssid, out _), ssid);

            var page = await local.GetStringAsync("/Session/GenerateQRCode?ssid=" + ssid);
            // Takes the base64 text of the PNG data URI from the page, HTML-decoding it first in
            // case the attribute holds entities, and checks the PNG signature.
            var png = Convert.FromBase64String(WebUtility.HtmlDecode(Regex.Match(page, "data:image/png;base64,([^\"]+)").Groups[1].Value));
            Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, png.Take(4));
            var uploadUrl = WebUtility.HtmlDecode(Regex.Match(page, "id=\"uploadurl\" href=\"([^\"]+)\"").Groups[1].Value);
            // The upload link must use the lower-cased machine name and the public Port, not
            // LocalPort. The comparison ignores case.
            Assert.Equal($"http://{Environment.MachineName.ToLowerInvariant()}:{portal.Port}/Session/ShareFile?secureSessionId={ssid}", uploadUrl, ignoreCase: true);

            // The phone opens the link (here through 127.0.0.1) and sends files.
            var phone = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() }) { BaseAddress = portal.Http.BaseAddress };
            // Each call loads the share form and then posts a multipart form with that form's
            // antiforgery token, the session id and a small text file. It returns the page text of
            // the answer.
            async Task<string> Send(string id, string fileName)
            {
                // The GET must come before the POST. It puts the antiforgery cookie into the
                // phone's CookieContainer, and the hidden token read from this page has to match
                // that cookie.
                var form = await phone.GetStringAsync("/Session/ShareFile?secureSessionId=" + id);
                var token = Regex.Match(form, "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]+)\"").Groups[1].Value;
                var content = new MultipartFormDataContent
                {
                    { new StringContent(token), "__RequestVerificationToken" },
                    { new StringContent(id), "SecureSessionId" },
                };
                var file = new ByteArrayContent(Encoding.UTF8.GetBytes("from the phone"));
                file.Headers.ContentType = new MediaTypeHeaderValue("text/plain");
                // The file part is named "File" and carries the caller's file name, which decides
                // both the name on the desktop and the extension check.
                content.Add(file, "File", fileName);
                return await (await phone.PostAsync("/Session/ShareFile", content)).Content.ReadAsStringAsync();
            }

            // The Wine user's Desktop, which the stand-in installation links to its own home folder.
            var desktop = Path.Combine(portal.Dir, "home");
            Assert.Contains("File shared successfully!", await Send(ssid, "note.txt"));
            // The second upload under the same name must not overwrite the first; it is stored as
            // "note (1).txt".
            Assert.Contains("File shared successfully!", await Send(ssid, "note.txt"));
            Assert.Equal("from the phone", File.ReadAllText(Path.Combine(desktop, "note.txt")));
            Assert.True(File.Exists(Path.Combine(desktop, "note (1).txt")));

            // An .exe upload is refused for its extension, and an unknown GUID is refused as an
            // invalid session. Neither file may appear on the desktop.
            Assert.Contains("Unauthorized file extension", await Send(ssid, "tool.exe"));
            Assert.Contains("Invalid session identifier.", await Send(Guid.NewGuid().ToString(), "other.txt"));
            Assert.False(File.Exists(Path.Combine(desktop, "tool.exe")) || File.Exists(Path.Combine(desktop, "other.txt")));
        }

        [Fact]
        public async Task TheSharePageLogsTheForwardedAddressOnlyFromAProxyOnThisMachine()
        {
            // A client elsewhere is played by this machine's network address (if it has one).
            var address = NetworkInterface.GetAllNetworkInterfaces().SelectMany(i => i.GetIPProperties().UnicastAddresses).Select(a => a.Address)
                .FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(a));
            // Two cases are checked. A request over loopback with X-Forwarded-For must log the
            // forwarded address. A request from the machine's own non-loopback IPv4 address must
            // log that address and ignore the header. If no such address exists, the second host
            // is null and that case is skipped.
            foreach (var (host, forwardedFor, logged) in new[] { ("127.0.0.1", "203.0.113.7", "203.0.113.7"), (address?.ToString(), "203.0.113.8", address?.ToString()) })
            {
                if (host == null)
                    continue;
                // The portal must also be listening on the non-loopback address for the second
                // case to connect.
                var client = new HttpClient { BaseAddress = new Uri($"http://{host}:{portal.Port}") };
                client.DefaultRequestHeaders.Add("X-Forwarded-For", forwardedFor);
                // A GET with no file makes the portal write an "empty request" log line, and the
                // portal log is read right after the call returns.
                await client.GetAsync("/Session/ShareFile");
                // The last matching line is used so that earlier runs of this loop do not count.
                // TrimEnd removes a trailing carriage return before the EndsWith check.
                Assert.EndsWith(logged, portal.PortalLog.Split('\n').Last(l => l.Contains("Received empty request to ShareFile from IP")).TrimEnd());
            }
        }
    }
}
