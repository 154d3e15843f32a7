/*
 * Exercises Api's settings, Server, SignedMessage and WebSocket Client in this process on the
 * shared ProductInstall.Machine, whose registry this process reads through Mono. All tests share
 * the same registry and files, and some change them, so the settings tests call WriteStores first
 * to put one known value in each store. The server tests start the local API service from the
 * install with StartLocalApiService and end it in finally. An in-process Listener on a free port
 * answers wherever a fixed reply is needed. Because the assembly disables test parallelization, no
 * two tests touch this shared state at once.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Api;
using Api.WebSocket;
using Api.WebSocket.Messages;
using Api.WebSocket.Models;
using IniParser;
using Microsoft.Win32;
using Newtonsoft.Json;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// Settings, the farm server, signed messages and the encrypted WebSocket through Api's classes,
    /// on the stand-in installation. The local API service and the client web server are other
    /// programs of the product: the local API service's stand-in (stubs/LocalApiService) runs on the
    /// installation; a listener on 127.0.0.1 stands in for the client web server and for answers
    /// the service does not give.
    /// </summary>
    public class SettingsAndServerTests
    {
        /// <summary>
        /// The field is static, so every test here writes into the same install; its registry and
        /// files keep whatever one test leaves for the next.
        /// </summary>
        static readonly ProductInstall install = ProductInstall.Machine;
        static string Inst => Path.Combine(install.Dir, "inst");
        static string Files => install.FilesPath;
        /// <summary>
        /// Registry root of the product's values. The JWTS key below it holds the ports and version
        /// that Server.Local reads.
        /// </summary>
        const string RalleTo = @"HKEY_LOCAL_MACHINE\SOFTWARE\RalleTo";
        const string Jwts = RalleTo + @"\JWTS";

        /// <summary>
        /// Binding to port 0 lets the system pick an unused loopback port. The listener is stopped
        /// at once, so a service or a Listener can then take that port.
        /// </summary>
        static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>Answers HTTP requests on 127.0.0.1:port with Answer and keeps each request's method, URL and body.</summary>
        sealed class Listener : IDisposable
        {
            readonly HttpListener listener = new HttpListener();
            /// <summary>
            /// Hands each finished request from the background loop to Next, which runs on the
            /// test's thread.
            /// </summary>
            readonly BlockingCollection<string[]> requests = new BlockingCollection<string[]>();
            /// <summary>
            /// Read anew for each request, so a test can change it between calls, as Outcome does.
            /// </summary>
            public string Answer = "OK";

            public Listener(int port)
            {
                listener.Prefixes.Add($"http://127.0.0.1:{port}/");
                listener.Start();
                // GetContext blocks until a request arrives; the loop stops once Dispose closes
                // the listener.
                Task.Run(() =>
                {
                    while (listener.IsListening)
                    {
                        var context = listener.GetContext();
                        // The body is read in full before the answer is written. The request is
                        // recorded only after the response is closed, so the caller may have its
                        // answer before Next sees the request.
                        var body = new StreamReader(context.Request.InputStream).ReadToEnd();
                        var bytes = Encoding.UTF8.GetBytes(Answer);
                        context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                        context.Response.Close();
                        requests.Add(new[] { context.Request.HttpMethod, context.Request.RawUrl, body });
                    }
                });
            }

            public string[] Next()
            {
                // Waits at most 10 seconds, then fails the test with "no request came".
                Assert.True(requests.TryTake(out var request, 10000), "no request came");
                return request;
            }

            public void Dispose() => listener.Close();
        }

        /// <summary>One value in each store a setting can come from.</summary>
        static void WriteStores()
        {
            // "maybe" is not a value that enablephonetordp accepts; the read test uses it to check
            // the fallback to the default.
            File.WriteAllText(Path.Combine(Files, "AppControl.ini"), "[Security]\r\nnoweb4admin=yes\r\nenablephonetordp=maybe\r\n", Encoding.Unicode);
            Registry.SetValue(RalleTo + @"\hashes", "admp", "ABCD");
            // idcc is read back as the UseRDSRole setting.
            Registry.SetValue(RalleTo, "idcc", 1, RegistryValueKind.DWord);
            Registry.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Softland\novaPDF 11", "MaxAllowedJobsDriver", "50");
            Registry.SetValue(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Control\Terminal Server\WinStations", "DWMFRAMEINTERVAL", 15, RegistryValueKind.DWord);
            // The stand-in machine is Windows 10, which has the per-user services.
            Registry.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion", "CurrentMajorVersionNumber", 10, RegistryValueKind.DWord);
            Registry.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion", "CurrentMinorVersionNumber", 0, RegistryValueKind.DWord);
            // 443 is the HTTPS port that the disable_http_only check compares against in the write
            // test.
            Registry.SetValue(Jwts, "porthttps", 443, RegistryValueKind.DWord);
            Directory.CreateDirectory(Path.Combine(Inst, "WebPortal"));
            File.WriteAllText(Path.Combine(Inst, "WebPortal", "log4net.config"), "<log4net>\r\n<root>\r\n<level value=\"DEBUG\" />\r\n</root>\r\n</log4net>\r\n");
            File.WriteAllText(Path.Combine(Files, "lockoutsettings.ini"), "[Lockout]\r\nmaxfailedattempts=5\r\n", Encoding.Unicode);
            File.WriteAllText(Path.Combine(Files, "vpsettings.ini"), "[Global]\r\nRunToolOnLogon=Yes\r\n", Encoding.Unicode);
            Directory.CreateDirectory(Path.Combine(Inst, "Clients"));
            // settings.bin is plain key=value text, and the quotes around ":443" are part of the
            // file.
            File.WriteAllText(Path.Combine(Inst, "Clients", "settings.bin"), "disable_rdp=true\r\ndisable_http_only=\":443\"\r\n");
            File.WriteAllText(Path.Combine(Files, "filetransfer.ini"), "[Transfer]\r\nmax=1\r\n", Encoding.Unicode);
        }

        /// <summary>
        /// Reads one value of a UTF-16 ini under FilesPath with IniParser, to check what a Write
        /// left on disk.
        /// </summary>
        static string IniValue(string file, string section, string key) => new FileIniDataParser().ReadFile(Path.Combine(Files, file), Encoding.Unicode)[section][key];

        [Fact]
        public void SettingsAreReadFromEveryStoreWithTheirDefaultAndTitle()
        {
            WriteStores();

            // ToDictionary throws on a duplicate key, so each setting name must be unique.
            var settings = Setting.GetAll().ToDictionary(s => s.Name);

            var listed = new FileIniDataParser().ReadFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "settingslist.ini"));
            // The names must be exactly the keys of every section of settingslist.ini in the
            // output folder, plus FileTransfer; both sides are sorted before the comparison.
            Assert.Equal(listed.Sections.SelectMany(s => s.Keys).Select(k => k.KeyName).Concat(new[] { "FileTransfer" }).OrderBy(n => n), settings.Keys.OrderBy(n => n));

            var noweb4admin = settings["AppControl>Security>noweb4admin"];
            Assert.Equal(new[] { "yes", "no", "Refuse web access to administrators" }, new[] { noweb4admin.Value, noweb4admin.DefaultValue, noweb4admin.Title });
            Assert.True(noweb4admin.ExistsInFile);
            // A value the setting refuses leaves the default.
            Assert.Equal("yes", settings["AppControl>Security>enablephonetordp"].Value);
            Assert.False(settings["AppControl>Security>enablephonetordp"].ExistsInFile);

            // The stored PIN hash is never shown; the value comes back masked.
            Assert.Equal("****", settings["Registry>AdminToolPinCode"].Value);
            Assert.Equal("1", settings["Registry>UseRDSRole"].Value);
            Assert.Equal("50", settings["Registry>UniversalPrinterMaxAllowedJobsDriver"].Value);
            Assert.Equal("yes", settings["Registry>Enable60FpsFrameRate"].Value);
            Assert.Equal("DEBUG", settings["Logs>WebPortal"].Value);
            Assert.Equal("5", settings["Lockout>Lockout>maxfailedattempts"].Value);
            Assert.Equal("Yes", settings["vpsettings>RunToolOnLogon"].Value);
            // The file's true is read as the setting's yes.
            Assert.Equal("yes", settings["SettingsBin>disable_rdp"].Value);
            Assert.False(settings["SettingsBin>approve_by_cookie"].ExistsInFile);
            var httpOnly = Assert.IsType<ChoiceWithCustomSetting>(settings["SettingsBin>disable_http_only"]);
            // The quoted ":443" makes the choice custom, and the quotes are stripped from
            // CustomValue.
            Assert.Equal(new[] { "custom", ":443" }, new[] { httpOnly.Value, httpOnly.CustomValue });
            Assert.Equal("Other", settings["FileTransfer"].Type);
            // FileTransfer carries the whole filetransfer.ini as Base64; decoding it as UTF-16
            // gives back the written text.
            Assert.Equal("[Transfer]\r\nmax=1\r\n", Encoding.Unicode.GetString(Convert.FromBase64String(settings["FileTransfer"].Value)));
        }

        [Fact]
        public void SettingsAreWrittenToTheirStoreAndAnInvalidValueIsRefusedWithItsMessage()
        {
            WriteStores();
            // A free port serves as the client web server's HTTP port, so the Listener below
            // receives the reload request.
            var httpPort = FreePort();
            Registry.SetValue(Jwts, "porthttp", httpPort, RegistryValueKind.DWord);
            var settings = Setting.GetAll().ToDictionary(s => s.Name);
            // Sets the value, then writes it. The returned DetailedResult goes straight into
            // Assert.True, so it converts to bool.
            Common.Types.DetailedResult Write(string name, string value)
            {
                settings[name].Value = value;
                return settings[name].Write();
            }

            Assert.True(Write("AppControl>Security>noweb4admin", "no"));
            Assert.Contains("noweb4admin=no", File.ReadAllText(Path.Combine(Files, "AppControl.ini")));
            // Mono keeps no ACL on its registry: the admin-only ACL on RalleTo\hashes is Windows's.
            Assert.True(Write("Registry>AdminToolPinCode", "1234"));
            // The PIN is not stored as typed: admp holds the 64-hex-digit string expected here.
            Assert.Equal("03AC674216F3E15C761EE1A5E255F067953623C8B388B4459E13F978D7C846F4", Registry.GetValue(RalleTo + @"\hashes", "admp", null));
            Assert.True(Write("Registry>UseRDSRole", "0"));
            // "0" becomes DWord 0, which GetValue returns as an int.
            Assert.Equal(0, Registry.GetValue(RalleTo, "idcc", null));
            Assert.True(Write("Logs>WebPortal", "ERROR"));
            Assert.Contains("<level value=\"ERROR\" />", File.ReadAllText(Path.Combine(Inst, "WebPortal", "log4net.config")));
            Assert.True(Write("Lockout>Lockout>maxfailedattempts", "3"));
            Assert.Equal("3", IniValue("lockoutsettings.ini", "Lockout", "maxfailedattempts"));
            Assert.True(Write("vpsettings>RunToolOnLogon", "No"));
            Assert.Equal("No", IniValue("vpsettings.ini", "Global", "RunToolOnLogon"));
            // The Base64 holds UTF-16 text, so the file is read back as UTF-16 for the comparison.
            Assert.True(Write("FileTransfer", Convert.ToBase64String(Encoding.Unicode.GetBytes("[Transfer]\r\nmax=2\r\n"))));
            Assert.Equal("[Transfer]\r\nmax=2\r\n", File.ReadAllText(Path.Combine(Files, "filetransfer.ini"), Encoding.Unicode));

            // settings.bin is saved, then the client web server is asked to reload it.
            using (var webServer = new Listener(httpPort))
            {
                Assert.True(Write("SettingsBin>disable_rdp", "no"));
                // Only the method and URL are compared; the body in the third element is ignored.
                // The Listener is disposed right after, before the file is read.
                Assert.Equal(new[] { "GET", "/w0j3?settings.bin" }, webServer.Next().Take(2));
            }
            var settingsBin = File.ReadAllText(Path.Combine(Inst, "Clients", "settings.bin"));
            // The setting's no is written to settings.bin as false.
            Assert.Contains("disable_rdp=false", settingsBin);

            // HTTPS only on a port other than the configured HTTPS port is refused with the reason.
            var httpOnly = (ChoiceWithCustomSetting)settings["SettingsBin>disable_http_only"];
            httpOnly.CustomValue = ":8443";
            // 8443 differs from the porthttps value of 443 set by WriteStores, so Write refuses
            // it; the message names both ports.
            var refused = httpOnly.Write();
            Assert.False(refused.Success);
            Assert.Equal("The HTTPS port is 443, not 8443: change the HTTPS port first.", refused.Message);
            // A refused write leaves the text of settings.bin exactly as it was.
            Assert.Equal(settingsBin, File.ReadAllText(Path.Combine(Inst, "Clients", "settings.bin")));

            // settings.js: a value given in quotes is written as it is, another one is quoted.
            var settingsJs = Path.Combine(Inst, "Clients", "www", "software", "html5", "settings.js");
            Directory.CreateDirectory(Path.GetDirectoryName(settingsJs));
            // SettingsJs works on this file at its fixed path under Clients/www/software/html5,
            // which here holds a single W.lang assignment.
            File.WriteAllText(settingsJs, "W.lang = \"as_browser\";\n");
            var js = new SettingsJs();
            js.Update("lang", "\"fr\"");
            js.Save();
            Assert.Equal("W.lang = \"fr\";\n", File.ReadAllText(settingsJs));
            // The same instance is updated and saved again: the bare de is quoted, replacing fr.
            js.Update("lang", "de");
            js.Save();
            Assert.Equal("W.lang = \"de\";\n", File.ReadAllText(settingsJs));
        }

        /// <summary>
        /// Each setting is built directly, with no name or store, only to test that its kind
        /// survives JSON.
        /// </summary>
        [Fact]
        public void ASettingKeepsItsKindAndChecksThroughJson()
        {
            var settings = new List<Setting>
            {
                new ChoiceSetting(new[] { "yes", "no" }) { Value = "yes" },
                new ChoiceWithCustomSetting(new[] { "yes", "no", "custom" }) { Value = "custom", CustomValue = ":443" },
                new TextSetting { Value = "text" },
                new HexadecimalColorCodeSetting { Value = "0x00FF00" },
                new PositiveIntegerSetting { Value = "7" },
            };

            // The list is serialized and read back as List<Setting> with no serializer settings
            // given. Each element must still come back as its concrete kind.
            var read = JsonConvert.DeserializeObject<List<Setting>>(JsonConvert.SerializeObject(settings));

            Assert.Equal(settings.Select(s => s.GetType()), read.Select(s => s.GetType()));
            Assert.Equal(settings.Select(s => s.Value), read.Select(s => s.Value));
            Assert.Equal(":443", ((ChoiceWithCustomSetting)read[1]).CustomValue);
            // After the round trip, each setting still accepts its own value.
            Assert.Equal(new[] { true, true, true, true, true }, read.Select((s, i) => s.IsValidValue(settings[i].Value)));
            // Of the five kinds, only the text setting accepts "-0x1": it is not one of the
            // choices, not a valid color code and not a positive integer.
            Assert.Equal(new[] { false, false, true, false, false }, read.Select(s => s.IsValidValue("-0x1")));
        }

        [Fact]
        public void TheLocalServerHasTheInstallationsPortsAndVersionsAndTheKeyOfServerKey()
        {
            var keyFile = Path.Combine(Inst, "server.key");
            // These JWTS values become local's ApiPort, HttpPort, HttpsPort and ProductVersion.
            Registry.SetValue(Jwts, "portsvce", 19999, RegistryValueKind.DWord);
            Registry.SetValue(Jwts, "porthttp", 8080, RegistryValueKind.DWord);
            Registry.SetValue(Jwts, "porthttps", 8443, RegistryValueKind.DWord);
            Registry.SetValue(Jwts, "version", "9.1");

            // A missing server.key is made with a Windows file ACL, which Mono lacks: here the
            // installation's key file is given (stubs/install-product.sh makes it).
            var local = Server.Local;

            // RdpPort 3389 is not set in this test. ApiVersion is the version of the assembly that
            // holds Server.
            Assert.Equal(new object[] { "local", "127.0.0.1", 19999, 3389, 8080, 8443, "9.1", typeof(Server).Assembly.GetName().Version.ToString() },
                new object[] { local.Name, local.Hostname, local.ApiPort, local.RdpPort, local.HttpPort, local.HttpsPort, local.ProductVersion, local.ApiVersion });
            // The key is the first line of server.key.
            Assert.Equal(File.ReadAllLines(keyFile)[0], local.Key);
            // A second Server.Local gives the same key.
            Assert.Equal(local.Key, Server.Local.Key);
            Assert.True(local.IsHostnameLocalhost);

            // The copy takes local's values and changes only the host name; the localhost check
            // ignores case.
            var other = new Server(local) { Hostname = "LocalHost" };
            Assert.True(other.IsHostnameLocalhost);
            Assert.Equal(new[] { false, false, false }, new[] { "127.0.0.255", "10.0.0.1", null }.Select(h => new Server { Hostname = h }.IsHostnameLocalhost));
        }

        /// <summary>
        /// Starts the local API service's stand-in (stubs/LocalApiService) on the installation, on a
        /// free port that the registry gives as the API port (flushed: Mono writes registry changes
        /// to its files only seconds later).
        /// </summary>
        static Process StartLocalApiService()
        {
            // CreateSubKey opens the key or makes it. Flush forces Mono to write the registry file
            // now, so the child process sees the new port.
            using (var jwts = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\RalleTo\JWTS"))
            {
                jwts.SetValue("portsvce", FreePort(), RegistryValueKind.DWord);
                jwts.Flush();
            }
            // Output is redirected so the first line can be read. ReadLine blocks until the
            // service prints that line, which shows it is listening.
            var service = install.Start("LocalApiService.exe", redirect: true);
            Assert.StartsWith("LocalApiService listening", service.StandardOutput.ReadLine());
            return service;
        }

        [Fact]
        public void ApplicationsAreSignedAndPostedToTheLocalApiServiceAndEachOutcomeReachesTheCaller()
        {
            // GetApps reads the applications from this AppControl.ini; the Notepad entry is the
            // one expected back from the service.
            File.WriteAllText(Path.Combine(Files, "AppControl.ini"), "[Security]\r\nnoweb4admin=yes\r\n[App6]\r\nappname=Notepad\r\npath=C:\\notepad.exe\r\n", Encoding.Unicode);
            var apps = ApplicationIni.GetApps();
            var keyFile = Path.Combine(Inst, "server.key");
            // The current key is kept so finally can restore it, and later tests sign with the key
            // that the service uses.
            var key = File.ReadAllText(keyFile);
            var service = StartLocalApiService();
            var local = Server.Local;
            try
            {
                // Wait blocks until the post is done. A failure here would come as
                // AggregateException, unlike GetAwaiter().GetResult below, which throws the
                // Server.Exception itself.
                local.ApplyApplicationsAsync(apps).Wait();
                // The service keeps what it was sent in applications.local.json in the install.
                var kept = JsonConvert.DeserializeObject<List<ApplicationIni>>(File.ReadAllText(Path.Combine(Inst, "applications.local.json")));
                Assert.Equal("Notepad", kept.Single().appname);

                // Signed with another key than the service's: its error message reaches the caller.
                File.WriteAllText(keyFile, "another key\r\n");
                // Replacing server.key between two calls is enough to make the two sides disagree
                // on the signature.
                var refused = Assert.ThrowsAny<Server.Exception>(() => local.ApplyApplicationsAsync(apps).GetAwaiter().GetResult());
                // The exact type is Server.Exception, not a subclass, and the message is the
                // service's own.
                Assert.Equal(new object[] { typeof(Server.Exception), "The signature of the message is not valid" }, new object[] { refused.GetType(), refused.Message });
            }
            finally
            {
                // The key is restored and the service ended even when an assertion above fails.
                File.WriteAllText(keyFile, key);
                ProductInstall.Terminate(service);
            }
            // With the service ended, nothing accepts on its port, which surfaces as
            // CannotContactServer.
            Assert.IsType<Server.Exception.CannotContactServer>(Assert.ThrowsAny<Server.Exception>(() => local.ApplyApplicationsAsync(apps).GetAwaiter().GetResult()));

            // Answers the service does not give.
            local.ApiPort = FreePort();
            // local's ApiPort is mutable, so it now points at a free port where a Listener gives
            // fixed answers.
            using (var other = new Listener(local.ApiPort))
            {
                System.Exception Outcome(string answer)
                {
                    other.Answer = answer;
                    return Assert.ThrowsAny<Server.Exception>(() => local.ApplyApplicationsAsync(apps).GetAwaiter().GetResult());
                }
                // A well-formed false answer and a body that is not a usable reply give two
                // different exception kinds.
                Assert.IsType<Server.Exception.UnspecifiedServerError>(Outcome("false"));
                Assert.IsType<Server.Exception.CannotProcessServerResponse>(Outcome("<html>"));
            }
        }

        [Fact]
        public void ASignedMessageVerifiesOnlyWithItsKeyAndWhileFresh()
        {
            // These servers are built without an install; each gets its key through SetKey.
            var server = new Server();
            server.SetKey("shared key");
            var other = new Server();
            other.SetKey("other key");

            // Sign with a server uses that server's key, and only the same key verifies the
            // message.
            var message = new SignedMessage("{\"x\":1}");
            message.Sign(server);
            Assert.True(message.IsSignatureValid(server));
            Assert.False(message.IsSignatureValid(other));

            // The message is made 301 older and then signed again, so its signature is valid and
            // only its age is judged. The default limit refuses it, and a limit of 600 accepts it.
            message.Timestamp -= 301;
            message.Sign("shared key");
            Assert.False(message.IsSignatureValid(server));
            Assert.True(message.IsSignatureValid(server, 600));
        }

        /// <summary>
        /// Receives one message or fails after 10 seconds. WhenAny returns the receive task only if
        /// it finished first, so Result does not block.
        /// </summary>
        static async Task<GenericMessage> Receive(Client client)
        {
            var receive = client.ReceiveMessageAsync();
            Assert.Same(receive, await Task.WhenAny(receive, Task.Delay(10000)));
            return receive.Result;
        }

        [Fact]
        public async Task TheEncryptedWebSocketCarriesEachMessageBothWaysAndRefusesAStaleOne()
        {
            // srv/browse holds a.txt of three bytes and a sub folder that itself holds a folder,
            // for the listing checks.
            var folder = Path.GetDirectoryName(install.Server("browse/a.txt", "abc"));
            Directory.CreateDirectory(Path.Combine(folder, "sub", "inner"));
            var service = StartLocalApiService();
            try
            {
                var local = Server.Local;
                // Connects with local's host, API port and key. The using block disposes the
                // client after CloseAsync.
                Assert.True(Client.TryCreateClient(local, out var ws));
                using (ws)
                {
                    // Sends one request and awaits the next message, which must be of type T.
                    async Task<T> Ask<T>(GenericMessage request)
                    {
                        Assert.True(ws.TrySendMessage(request));
                        return Assert.IsType<T>(await Receive(ws));
                    }
                    Assert.Equal("hello", (await Ask<EchoMessage>(new EchoMessage { Text = "hello" })).Text);
                    // DriveMessage.GetDrives lists Windows drive letters: Mono on Linux gives "/"
                    // there and GetDrives fails on it, so no Drive answer comes before the next one.
                    Assert.True(ws.TrySendMessage(new DriveRequestMessage()));
                    Assert.Equal("after drives", (await Ask<EchoMessage>(new EchoMessage { Text = "after drives" })).Text);
                    // The listing gives the files with their names and sizes, and the folders,
                    // each telling whether it holds subfolders.
                    var listing = await Ask<DirectoryContentMessage>(new DirectoryContentRequestMessage { DirectoryPath = folder });
                    Assert.True(listing.DirectoryExists);
                    Assert.Equal(new object[] { "a.txt", 3L }, new object[] { listing.Files.Single().Name, listing.Files.Single().Size });
                    Assert.Equal(new[] { "sub" }, listing.Folders.Select(f => f.Name));
                    Assert.True(listing.Folders.Single().ContainsFolder);
                    // Asks for a.txt by name and working directory; the answer carries its size.
                    var file = await Ask<FileMessage>(new FileMessage { File = new FileModel { Name = "a.txt", WorkingDirectory = folder } });
                    Assert.Equal(new object[] { "a.txt", 3L }, new object[] { file.File.Name, file.File.Size });
                    await ws.CloseAsync();
                }

                // A message with a stale timestamp is refused: the fresh one after it is answered first.
                using (var socket = new ClientWebSocket())
                {
                    // A raw socket is used instead of Client, so the frames can be built by hand
                    // with any timestamp.
                    await socket.ConnectAsync(new Uri($"ws://127.0.0.1:{local.ApiPort}"), CancellationToken.None);
                    var now = SignedMessage.GetTimestamp();
                    // The old frame is dated 600 before now. Both frames are sent before any reply
                    // is read.
                    foreach (var (timestamp, text) in new[] { (now - 600, "old"), (now, "new") })
                    {
                        // The frame's JSON is encrypted with the server key and, as a string, the
                        // same timestamp that the frame carries.
                        var frame = JsonConvert.SerializeObject(new { Timestamp = timestamp, Type = MessageType.Echo, EncryptedMessage = EncryptionHelper.EncryptString(local.Key, timestamp.ToString(), "{\"Text\":\"" + text + "\"}") });
                        await socket.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes(frame)), WebSocketMessageType.Binary, true, CancellationToken.None);
                    }
                    // Client wraps the open socket with the key to decrypt what the service sends
                    // back.
                    using (var client = new Client(socket, local.Key))
                        Assert.Equal("new", Assert.IsType<EchoMessage>(await Receive(client)).Text);
                }
            }
            finally
            {
                ProductInstall.Terminate(service);
            }
        }

        [Fact]
        public void ApiWebClientGivesUpAfterItsTimeout()
        {
            // The listener never accepts, so a connection opens but no HTTP answer ever comes.
            var silent = new TcpListener(IPAddress.Loopback, 0);
            silent.Start();
            try
            {
                var started = DateTime.UtcNow;
                // ApiWebClient(500) must give up with a Timeout status; the 4-second bound shows
                // that its own short limit applies.
                var error = Assert.Throws<WebException>(() => new ApiWebClient(500).DownloadString($"http://127.0.0.1:{((IPEndPoint)silent.LocalEndpoint).Port}/"));
                Assert.Equal(WebExceptionStatus.Timeout, error.Status);
                Assert.True(DateTime.UtcNow - started < TimeSpan.FromSeconds(4));
            }
            finally
            {
                silent.Stop();
            }
        }

        [Fact]
        public void ASessionGivesItsDurationInSecondsAndItsColumnsByNumber()
        {
            var session = new Session { Id = 3, User = "bob", State = Session.SessionState.Active, SessionDuration = "1:02:03", ServerName = "srv" };
            // 1:02:03 is 1 × 3600 + 2 × 60 + 3 = 3723 seconds.
            Assert.Equal(3723, session.GetSessionDurationAsDouble());
            // Column numbers map to fields: 1 and 0 both give the Id, 2 the user, 4 the state, 8
            // the duration as given and 9 the server name.
            Assert.Equal(new[] { "3", "bob", "Active", "1:02:03", "srv", "3" }, new[] { 1, 2, 4, 8, 9, 0 }.Select(i => session[i]));
            session.SessionDuration = "62:03";
            // The two-part "62:03" gives 0 rather than a number of seconds.
            Assert.Equal(0, session.GetSessionDurationAsDouble());
        }
    }
}
