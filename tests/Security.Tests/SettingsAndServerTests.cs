using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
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
    /// programs of the product: each test stands in for them with a listener on 127.0.0.1.
    /// </summary>
    public class SettingsAndServerTests
    {
        static readonly ProductInstall install = ProductInstall.Machine;
        static string Inst => Path.Combine(install.Dir, "inst");
        static string Files => install.FilesPath;
        const string RalleTo = @"HKEY_LOCAL_MACHINE\SOFTWARE\RalleTo";
        const string Jwts = RalleTo + @"\JWTS";

        static SettingsAndServerTests()
        {
            // The installation's server key: Server makes a missing one with a Windows file ACL,
            // which Mono lacks.
            File.WriteAllText(Path.Combine(Inst, "server.key"), "TestServerKey0123456789abcdefgh\r\n");
        }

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
            readonly BlockingCollection<string[]> requests = new BlockingCollection<string[]>();
            public string Answer = "OK";

            public Listener(int port)
            {
                listener.Prefixes.Add($"http://127.0.0.1:{port}/");
                listener.Start();
                Task.Run(() =>
                {
                    while (listener.IsListening)
                    {
                        var context = listener.GetContext();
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
                Assert.True(requests.TryTake(out var request, 10000), "no request came");
                return request;
            }

            public void Dispose() => listener.Close();
        }

        /// <summary>One value in each store a setting can come from.</summary>
        static void WriteStores()
        {
            File.WriteAllText(Path.Combine(Files, "AppControl.ini"), "[Security]\r\nnoweb4admin=yes\r\nenablephonetordp=maybe\r\n", Encoding.Unicode);
            Registry.SetValue(RalleTo + @"\hashes", "admp", "ABCD");
            Registry.SetValue(RalleTo, "idcc", 1, RegistryValueKind.DWord);
            Registry.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Softland\novaPDF 11", "MaxAllowedJobsDriver", "50");
            Registry.SetValue(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Control\Terminal Server\WinStations", "DWMFRAMEINTERVAL", 15, RegistryValueKind.DWord);
            // The stand-in machine is Windows 10, which has the per-user services.
            Registry.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion", "CurrentMajorVersionNumber", 10, RegistryValueKind.DWord);
            Registry.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion", "CurrentMinorVersionNumber", 0, RegistryValueKind.DWord);
            Registry.SetValue(Jwts, "porthttps", 443, RegistryValueKind.DWord);
            Directory.CreateDirectory(Path.Combine(Inst, "WebPortal"));
            File.WriteAllText(Path.Combine(Inst, "WebPortal", "log4net.config"), "<log4net>\r\n<root>\r\n<level value=\"DEBUG\" />\r\n</root>\r\n</log4net>\r\n");
            File.WriteAllText(Path.Combine(Files, "lockoutsettings.ini"), "[Lockout]\r\nmaxfailedattempts=5\r\n", Encoding.Unicode);
            File.WriteAllText(Path.Combine(Files, "vpsettings.ini"), "[Global]\r\nRunToolOnLogon=Yes\r\n", Encoding.Unicode);
            Directory.CreateDirectory(Path.Combine(Inst, "Clients"));
            File.WriteAllText(Path.Combine(Inst, "Clients", "settings.bin"), "disable_rdp=true\r\ndisable_http_only=\":443\"\r\n");
            File.WriteAllText(Path.Combine(Files, "filetransfer.ini"), "[Transfer]\r\nmax=1\r\n", Encoding.Unicode);
        }

        static string IniValue(string file, string section, string key) => new FileIniDataParser().ReadFile(Path.Combine(Files, file), Encoding.Unicode)[section][key];

        [Fact]
        public void SettingsAreReadFromEveryStoreWithTheirDefaultAndTitle()
        {
            WriteStores();

            var settings = Setting.GetAll().ToDictionary(s => s.Name);

            var listed = new FileIniDataParser().ReadFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "settingslist.ini"));
            Assert.Equal(listed.Sections.SelectMany(s => s.Keys).Select(k => k.KeyName).Concat(new[] { "FileTransfer" }).OrderBy(n => n), settings.Keys.OrderBy(n => n));

            var noweb4admin = settings["AppControl>Security>noweb4admin"];
            Assert.Equal(new[] { "yes", "no", "Refuse web access to administrators" }, new[] { noweb4admin.Value, noweb4admin.DefaultValue, noweb4admin.Title });
            Assert.True(noweb4admin.ExistsInFile);
            // A value the setting refuses leaves the default.
            Assert.Equal("yes", settings["AppControl>Security>enablephonetordp"].Value);
            Assert.False(settings["AppControl>Security>enablephonetordp"].ExistsInFile);

            Assert.Equal("****", settings["Registry>AdminToolPinCode"].Value);
            Assert.Equal("1", settings["Registry>UseRDSRole"].Value);
            Assert.Equal("50", settings["Registry>UniversalPrinterMaxAllowedJobsDriver"].Value);
            Assert.Equal("yes", settings["Registry>Enable60FpsFrameRate"].Value);
            Assert.Equal("DEBUG", settings["Logs>WebPortal"].Value);
            Assert.Equal("5", settings["Lockout>Lockout>maxfailedattempts"].Value);
            Assert.Equal("Yes", settings["vpsettings>RunToolOnLogon"].Value);
            Assert.Equal("yes", settings["SettingsBin>disable_rdp"].Value);
            Assert.False(settings["SettingsBin>approve_by_cookie"].ExistsInFile);
            var httpOnly = Assert.IsType<ChoiceWithCustomSetting>(settings["SettingsBin>disable_http_only"]);
            Assert.Equal(new[] { "custom", ":443" }, new[] { httpOnly.Value, httpOnly.CustomValue });
            Assert.Equal("Other", settings["FileTransfer"].Type);
            Assert.Equal("[Transfer]\r\nmax=1\r\n", Encoding.Unicode.GetString(Convert.FromBase64String(settings["FileTransfer"].Value)));
        }

        [Fact]
        public void SettingsAreWrittenToTheirStoreAndAnInvalidValueIsRefusedWithItsMessage()
        {
            WriteStores();
            var httpPort = FreePort();
            Registry.SetValue(Jwts, "porthttp", httpPort, RegistryValueKind.DWord);
            var settings = Setting.GetAll().ToDictionary(s => s.Name);
            Common.Types.DetailedResult Write(string name, string value)
            {
                settings[name].Value = value;
                return settings[name].Write();
            }

            Assert.True(Write("AppControl>Security>noweb4admin", "no"));
            Assert.Contains("noweb4admin=no", File.ReadAllText(Path.Combine(Files, "AppControl.ini")));
            // Mono keeps no ACL on its registry: the admin-only ACL on RalleTo\hashes is Windows's.
            Assert.True(Write("Registry>AdminToolPinCode", "1234"));
            Assert.Equal("03AC674216F3E15C761EE1A5E255F067953623C8B388B4459E13F978D7C846F4", Registry.GetValue(RalleTo + @"\hashes", "admp", null));
            Assert.True(Write("Registry>UseRDSRole", "0"));
            Assert.Equal(0, Registry.GetValue(RalleTo, "idcc", null));
            Assert.True(Write("Logs>WebPortal", "ERROR"));
            Assert.Contains("<level value=\"ERROR\" />", File.ReadAllText(Path.Combine(Inst, "WebPortal", "log4net.config")));
            Assert.True(Write("Lockout>Lockout>maxfailedattempts", "3"));
            Assert.Equal("3", IniValue("lockoutsettings.ini", "Lockout", "maxfailedattempts"));
            Assert.True(Write("vpsettings>RunToolOnLogon", "No"));
            Assert.Equal("No", IniValue("vpsettings.ini", "Global", "RunToolOnLogon"));
            Assert.True(Write("FileTransfer", Convert.ToBase64String(Encoding.Unicode.GetBytes("[Transfer]\r\nmax=2\r\n"))));
            Assert.Equal("[Transfer]\r\nmax=2\r\n", File.ReadAllText(Path.Combine(Files, "filetransfer.ini"), Encoding.Unicode));

            // settings.bin is saved, then the client web server is asked to reload it.
            using (var webServer = new Listener(httpPort))
            {
                Assert.True(Write("SettingsBin>disable_rdp", "no"));
                Assert.Equal(new[] { "GET", "/w0j3?settings.bin" }, webServer.Next().Take(2));
            }
            var settingsBin = File.ReadAllText(Path.Combine(Inst, "Clients", "settings.bin"));
            Assert.Contains("disable_rdp=false", settingsBin);

            // HTTPS only on a port other than the configured HTTPS port is refused with the reason.
            var httpOnly = (ChoiceWithCustomSetting)settings["SettingsBin>disable_http_only"];
            httpOnly.CustomValue = ":8443";
            var refused = httpOnly.Write();
            Assert.False(refused.Success);
            Assert.Equal("The HTTPS port is 443, not 8443: change the HTTPS port first.", refused.Message);
            Assert.Equal(settingsBin, File.ReadAllText(Path.Combine(Inst, "Clients", "settings.bin")));
        }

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

            var read = JsonConvert.DeserializeObject<List<Setting>>(JsonConvert.SerializeObject(settings));

            Assert.Equal(settings.Select(s => s.GetType()), read.Select(s => s.GetType()));
            Assert.Equal(settings.Select(s => s.Value), read.Select(s => s.Value));
            Assert.Equal(":443", ((ChoiceWithCustomSetting)read[1]).CustomValue);
            Assert.Equal(new[] { true, true, true, true, true }, read.Select((s, i) => s.IsValidValue(settings[i].Value)));
            Assert.Equal(new[] { false, false, true, false, false }, read.Select(s => s.IsValidValue("-0x1")));
        }

        [Fact]
        public void TheLocalServerHasTheInstallationsPortsAndVersionsAndTheKeyOfServerKey()
        {
            var keyFile = Path.Combine(Inst, "server.key");
            Registry.SetValue(Jwts, "portsvce", 19999, RegistryValueKind.DWord);
            Registry.SetValue(Jwts, "porthttp", 8080, RegistryValueKind.DWord);
            Registry.SetValue(Jwts, "porthttps", 8443, RegistryValueKind.DWord);
            Registry.SetValue(Jwts, "version", "9.1");

            // A missing server.key is made with a Windows file ACL, which Mono lacks: here the
            // installation's key file is given (see the class's constructor).
            var local = Server.Local;

            Assert.Equal(new object[] { "local", "127.0.0.1", 19999, 3389, 8080, 8443, "9.1", typeof(Server).Assembly.GetName().Version.ToString() },
                new object[] { local.Name, local.Hostname, local.ApiPort, local.RdpPort, local.HttpPort, local.HttpsPort, local.ProductVersion, local.ApiVersion });
            Assert.Equal(File.ReadAllLines(keyFile)[0], local.Key);
            Assert.Equal(local.Key, Server.Local.Key);
            Assert.True(local.IsHostnameLocalhost);

            var other = new Server(local) { Hostname = "LocalHost" };
            Assert.True(other.IsHostnameLocalhost);
            Assert.Equal(new[] { false, false, false }, new[] { "127.0.0.255", "10.0.0.1", null }.Select(h => new Server { Hostname = h }.IsHostnameLocalhost));
        }

        [Fact]
        public void ApplicationsAreSignedAndPostedToTheLocalApiServiceAndEachOutcomeReachesTheCaller()
        {
            File.WriteAllText(Path.Combine(Files, "AppControl.ini"), "[Security]\r\nnoweb4admin=yes\r\n[App6]\r\nappname=Notepad\r\npath=C:\\notepad.exe\r\n", Encoding.Unicode);
            var apps = ApplicationIni.GetApps();
            var apiPort = FreePort();
            Registry.SetValue(Jwts, "portsvce", apiPort, RegistryValueKind.DWord);
            var local = Server.Local;

            using (var service = new Listener(apiPort) { Answer = "true" })
            {
                local.ApplyApplicationsAsync(apps).Wait();
                var request = service.Next();
                Assert.Equal(new[] { "POST", "/api/server/local/applications" }, request.Take(2));
                var sent = JsonConvert.DeserializeObject<SignedMessage>(request[2]);
                Assert.True(sent.IsSignatureValid(local));
                Assert.Equal("Notepad", JsonConvert.DeserializeObject<List<ApplicationIni>>(sent.Message).Single().appname);

                System.Exception Outcome(string answer)
                {
                    service.Answer = answer;
                    return Assert.ThrowsAny<Server.Exception>(() => local.ApplyApplicationsAsync(apps).GetAwaiter().GetResult());
                }
                Assert.Equal("No such server", Assert.IsType<Server.Exception>(Outcome("{\"Message\":\"No such server\"}")).Message);
                Assert.IsType<Server.Exception.UnspecifiedServerError>(Outcome("false"));
                Assert.IsType<Server.Exception.CannotProcessServerResponse>(Outcome("<html>"));
            }
            Assert.IsType<Server.Exception.CannotContactServer>(Assert.ThrowsAny<Server.Exception>(() => local.ApplyApplicationsAsync(apps).GetAwaiter().GetResult()));
        }

        [Fact]
        public void ASignedMessageVerifiesOnlyWithItsKeyAndWhileFresh()
        {
            var server = new Server();
            server.SetKey("shared key");
            var other = new Server();
            other.SetKey("other key");

            var message = new SignedMessage("{\"x\":1}");
            message.Sign(server);
            Assert.True(message.IsSignatureValid(server));
            Assert.False(message.IsSignatureValid(other));

            message.Timestamp -= 301;
            message.Sign("shared key");
            Assert.False(message.IsSignatureValid(server));
            Assert.True(message.IsSignatureValid(server, 600));
        }

        /// <summary>
        /// The server's end of a WebSocket, as the local API service accepts it. Mono's HttpListener
        /// accepts no WebSocket (AcceptWebSocketAsync is not implemented there), so the upgrade is
        /// answered here and the socket made with Mono's WebSocket.CreateFromStream, which the net48
        /// reference assemblies do not show.
        /// </summary>
        static async Task<System.Net.WebSockets.WebSocket> AcceptWebSocket(TcpListener listener)
        {
            var stream = (await listener.AcceptTcpClientAsync()).GetStream();
            var request = new StringBuilder();
            while (!request.ToString().EndsWith("\r\n\r\n"))
                request.Append((char)stream.ReadByte());
            var key = Regex.Match(request.ToString(), @"Sec-WebSocket-Key: *(\S+)", RegexOptions.IgnoreCase).Groups[1].Value;
            using (var sha1 = SHA1.Create())
            {
                var accept = Convert.ToBase64String(sha1.ComputeHash(Encoding.ASCII.GetBytes(key + "258EAFA5-E914-47DA-95CA-C5AB0DC85B11")));
                var response = Encoding.ASCII.GetBytes("HTTP/1.1 101 Switching Protocols\r\nUpgrade: websocket\r\nConnection: Upgrade\r\nSec-WebSocket-Accept: " + accept + "\r\n\r\n");
                await stream.WriteAsync(response, 0, response.Length);
            }
            var createFromStream = typeof(System.Net.WebSockets.WebSocket).GetMethod("CreateFromStream", new[] { typeof(Stream), typeof(bool), typeof(string), typeof(TimeSpan) });
            return (System.Net.WebSockets.WebSocket)createFromStream.Invoke(null, new object[] { stream, true, null, TimeSpan.FromSeconds(30) });
        }

        [Fact]
        public async Task TheEncryptedWebSocketCarriesEachMessageBothWaysAndRefusesAStaleOne()
        {
            const string key = "shared key";
            var folder = Path.GetDirectoryName(install.Server("browse/a.txt", "abc"));
            Directory.CreateDirectory(Path.Combine(folder, "sub", "inner"));
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();

            // The local API service's side: a message with a stale timestamp, then an answer to
            // each request through Api's message classes.
            var peer = Task.Run(async () =>
            {
                var socket = await AcceptWebSocket(listener);
                var stale = SignedMessage.GetTimestamp() - 600;
                var staleFrame = JsonConvert.SerializeObject(new { Timestamp = stale, Type = MessageType.Echo, EncryptedMessage = EncryptionHelper.EncryptString(key, stale.ToString(), "{\"Text\":\"old\"}") });
                await socket.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes(staleFrame)), WebSocketMessageType.Binary, true, CancellationToken.None);
                using (var client = new Client(socket, key))
                {
                    GenericMessage request;
                    while ((request = await client.ReceiveMessageAsync()) != null)
                    {
                        switch (request)
                        {
                            case EchoMessage echo: client.TrySendMessage(new EchoMessage { Text = echo.Text }); break;
                            // DriveMessage.GetDrives lists Windows drive letters: Mono on Linux
                            // gives "/" there and GetDrives fails on it, so the peer answers with
                            // the letters of a Windows server.
                            case DriveRequestMessage _: client.TrySendMessage(new DriveMessage { DriveLetters = { "C:", "D:" } }); break;
                            case DirectoryContentRequestMessage content: client.TrySendMessage(DirectoryContentMessage.GetDirectoryContent(content.DirectoryPath, content.ForTreeView, out _)); break;
                            case FileMessage file: client.TrySendMessage(new FileMessage { File = new FileModel { Name = file.File.Name + ".copy", Size = file.File.Size } }); break;
                        }
                    }
                }
            });

            var server = new Server { Name = "srv", Hostname = "127.0.0.1", ApiPort = ((IPEndPoint)listener.LocalEndpoint).Port };
            server.SetKey(key);
            Assert.True(Client.TryCreateClient(server, out var ws));
            using (ws)
            {
                async Task<GenericMessage> Receive()
                {
                    var receive = ws.ReceiveMessageAsync();
                    Assert.Same(receive, await Task.WhenAny(receive, Task.Delay(10000)));
                    return receive.Result;
                }
                async Task<T> Ask<T>(GenericMessage request)
                {
                    Assert.True(ws.TrySendMessage(request));
                    return Assert.IsType<T>(await Receive());
                }
                Assert.Null(await Receive());
                Assert.Equal("hello", (await Ask<EchoMessage>(new EchoMessage { Text = "hello" })).Text);
                Assert.Equal(new[] { "C:", "D:" }, (await Ask<DriveMessage>(new DriveRequestMessage())).DriveLetters);
                var listing = await Ask<DirectoryContentMessage>(new DirectoryContentRequestMessage { DirectoryPath = folder });
                Assert.True(listing.DirectoryExists);
                Assert.Equal(new object[] { "a.txt", 3L }, new object[] { listing.Files.Single().Name, listing.Files.Single().Size });
                Assert.Equal(new[] { "sub" }, listing.Folders.Select(f => f.Name));
                Assert.True(listing.Folders.Single().ContainsFolder);
                var file = await Ask<FileMessage>(new FileMessage { File = new FileModel { Name = "a.txt", Size = 3 } });
                Assert.Equal(new object[] { "a.txt.copy", 3L }, new object[] { file.File.Name, file.File.Size });

                await ws.CloseAsync();
                Assert.True(peer.Wait(10000), "the peer did not see the socket close");
            }
            listener.Stop();
        }

        [Fact]
        public void ApiWebClientGivesUpAfterItsTimeout()
        {
            var silent = new TcpListener(IPAddress.Loopback, 0);
            silent.Start();
            try
            {
                var started = DateTime.UtcNow;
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
            Assert.Equal(3723, session.GetSessionDurationAsDouble());
            Assert.Equal(new[] { "3", "bob", "Active", "1:02:03", "srv", "3" }, new[] { 1, 2, 4, 8, 9, 0 }.Select(i => session[i]));
            session.SessionDuration = "62:03";
            Assert.Equal(0, session.GetSessionDurationAsDouble());
        }
    }
}
