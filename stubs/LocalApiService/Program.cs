// Stand-in for the product's local API service, another program of the product that is not here.
// It listens on 127.0.0.1:<HKLM\SOFTWARE\RalleTo\JWTS portsvce> (Api's Product.ApiPort) and answers,
// through Api's own classes, from the installation the registry points at:
// - POST /api/server/<name>/applications: the SignedMessage that Server.ApplyApplicationsAsync sends,
//   checked against this server's key (server.key, read at start); the applications are kept in
//   <installpath>\applications.<name>.json and `true` answered, else an Api Error with its message.
// - the encrypted WebSocket on the same port: Echo, DriveRequest, DirectoryContentRequest and File
//   answered by Api's Client and message classes.
// - the web portal's calls (004 LocalApiService): GET /api/servers/available and /api/servers/choose
//   (?username=&servernames=A;B), /loadbalancing/chooseserver and /api/assignedservers (?l=&d=),
//   from the farm's servers (farm.json), or this machine alone when there is no farm.
// Usage: stubs/mono-run.sh LocalApiService.exe, with HOME and MONO_REGISTRY_PATH of the installation.
using System;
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
using System.Web;
using Api;
using Api.WebSocket.Messages;
using Api.WebSocket.Models;
using Newtonsoft.Json;

namespace LocalApiService
{
    internal static class Program
    {
        /// <summary>This server, with the key of server.key as it was at start.</summary>
        static readonly Server local = Server.Local;

        static int choices;

        static void Main()
        {
            var listener = new TcpListener(IPAddress.Loopback, Product.ApiPort);
            listener.Start();
            Console.WriteLine("LocalApiService listening on 127.0.0.1:" + Product.ApiPort);
            while (true)
            {
                var connection = listener.AcceptTcpClient();
                Task.Run(() => Serve(connection));
            }
        }

        static async Task Serve(TcpClient connection)
        {
            using (connection)
            {
                try
                {
                    var stream = connection.GetStream();
                    var head = new StringBuilder();
                    while (!head.ToString().EndsWith("\r\n\r\n"))
                    {
                        var b = stream.ReadByte();
                        if (b < 0)
                            return;
                        head.Append((char)b);
                    }
                    string Header(string name) => Regex.Match(head.ToString(), "^" + name + @": *(.*?)\r$", RegexOptions.IgnoreCase | RegexOptions.Multiline).Groups[1].Value;
                    var requestLine = head.ToString().Split(' ');
                    var url = new Uri("http://127.0.0.1" + requestLine[1]);
                    var query = HttpUtility.ParseQueryString(url.Query);

                    if (Header("Upgrade").Equals("websocket", StringComparison.OrdinalIgnoreCase))
                    {
                        await AnswerWebSocket(stream, Header("Sec-WebSocket-Key"));
                        return;
                    }
                    if (Header("Expect").Equals("100-continue", StringComparison.OrdinalIgnoreCase))
                        Write(stream, "HTTP/1.1 100 Continue\r\n\r\n");
                    var body = new byte[int.TryParse(Header("Content-Length"), out var length) ? length : 0];
                    for (int read = 0; read < body.Length; )
                        read += stream.Read(body, read, body.Length - read);

                    var applications = Regex.Match(url.AbsolutePath, "^/api/server/([^/]+)/applications$");
                    string answer = null;
                    if (requestLine[0] == "POST" && applications.Success)
                        answer = KeepApplications(HttpUtility.UrlDecode(applications.Groups[1].Value), Encoding.UTF8.GetString(body));
                    else if (url.AbsolutePath == "/api/servers/available")
                        answer = JsonConvert.SerializeObject(AvailableServers(query["username"], query["servernames"]).Select(AccessInfo));
                    else if (url.AbsolutePath == "/api/servers/choose")
                        answer = JsonConvert.SerializeObject(new[] { ChooseServer(query["username"], query["servernames"]) }.Where(s => s != null).Select(AccessInfo));
                    else if (url.AbsolutePath == "/loadbalancing/chooseserver")
                        answer = ChooseServer(User(query["l"], query["d"]), null)?.Hostname ?? "loadbalancing-off";
                    else if (url.AbsolutePath == "/api/assignedservers")
                        answer = JsonConvert.SerializeObject(ServersFor(User(query["l"], query["d"]), null).Select(s => new KeyValuePair<string, string>(s.Name, s.Hostname)));

                    var bytes = Encoding.UTF8.GetBytes(answer ?? "Not found");
                    Write(stream, (answer == null ? "HTTP/1.1 404 Not Found" : "HTTP/1.1 200 OK") + "\r\nContent-Type: " + (answer?.StartsWith("[") == true ? "application/json" : "text/plain")
                        + "; charset=utf-8\r\nContent-Length: " + bytes.Length + "\r\nConnection: close\r\n\r\n");
                    stream.Write(bytes, 0, bytes.Length);
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine(e);
                }
            }
        }

        static void Write(Stream stream, string text)
        {
            var bytes = Encoding.ASCII.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// Keeps the applications of a message signed with this server's key; anything else is
        /// refused with an Error (answered 200, as ApplyApplicationsAsync reads the body only then).
        /// </summary>
        static string KeepApplications(string serverName, string body)
        {
            var message = JsonConvert.DeserializeObject<SignedMessage>(body);
            if (message == null || !message.IsSignatureValid(local))
                return JsonConvert.SerializeObject(new Error("The signature of the message is not valid"));
            var applications = JsonConvert.DeserializeObject<List<ApplicationIni>>(message.Message);
            File.WriteAllText(Path.Combine(Product.InstallPath, "applications." + serverName + ".json"), JsonConvert.SerializeObject(applications, Formatting.Indented));
            return "true";
        }

        /// <summary>
        /// The server's end of the encrypted WebSocket. Mono's HttpListener accepts no WebSocket
        /// (AcceptWebSocketAsync is not implemented there), so the upgrade is answered here and the
        /// socket made with Mono's WebSocket.CreateFromStream, which the net48 reference assemblies
        /// do not show.
        /// </summary>
        static async Task AnswerWebSocket(Stream stream, string key)
        {
            using (var sha1 = SHA1.Create())
                Write(stream, "HTTP/1.1 101 Switching Protocols\r\nUpgrade: websocket\r\nConnection: Upgrade\r\nSec-WebSocket-Accept: "
                    + Convert.ToBase64String(sha1.ComputeHash(Encoding.ASCII.GetBytes(key + "258EAFA5-E914-47DA-95CA-C5AB0DC85B11"))) + "\r\n\r\n");
            var createFromStream = typeof(System.Net.WebSockets.WebSocket).GetMethod("CreateFromStream", new[] { typeof(Stream), typeof(bool), typeof(string), typeof(TimeSpan) });
            var socket = (System.Net.WebSockets.WebSocket)createFromStream.Invoke(null, new object[] { stream, true, null, TimeSpan.FromSeconds(30) });
            using (var client = new Client(socket, local.Key))
            {
                while (socket.State == WebSocketState.Open)
                {
                    // null: the socket closed, or a message the client refused (stale, or not
                    // encrypted with this server's key).
                    var request = await client.ReceiveMessageAsync();
                    try
                    {
                        switch (request)
                        {
                            case EchoMessage echo:
                                client.TrySendMessage(echo);
                                break;
                            case DriveRequestMessage _:
                                client.TrySendMessage(DriveMessage.GetDrives());
                                break;
                            case DirectoryContentRequestMessage content:
                                var listing = DirectoryContentMessage.GetDirectoryContent(content.DirectoryPath, content.ForTreeView, out _);
                                listing.From = content.From;
                                client.TrySendMessage(listing);
                                break;
                            case FileMessage file:
                                // The file as this server sees it: size, write time, description, icon.
                                var folder = DirectoryContentMessage.GetDirectoryContent(file.File.WorkingDirectory, false, out _);
                                client.TrySendMessage(new FileMessage { File = folder.Files.FirstOrDefault(f => f.Name == file.File.Name) });
                                break;
                        }
                    }
                    catch (Exception e)
                    {
                        Console.Error.WriteLine(e);
                    }
                }
            }
        }

        /// <summary>The farm's servers (farm.json), or this machine alone when there is no farm.</summary>
        static IEnumerable<Server> FarmServers()
        {
            if (!File.Exists(Farm.ConfigFile))
                return new[] { local };
            return JsonConvert.DeserializeObject<Farm>(File.ReadAllText(Farm.ConfigFile)).Servers.Values.OrderBy(s => s.Name);
        }

        static string User(string login, string domain) => string.IsNullOrEmpty(domain) ? login : domain + "\\" + login;

        /// <summary>
        /// The servers assigned to the user (DOMAIN\ optional on either side) or to nobody in
        /// particular, restricted to the server names given (an application's servers= in
        /// AppControl.ini, as the portal sends them). Group membership is Windows's accounts', which
        /// this stand-in has not: a server assigned to groups only is nobody's here.
        /// </summary>
        static List<Server> ServersFor(string user, string serverNames)
        {
            var names = (serverNames ?? "").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            var userParts = (user ?? "").Split('\\');
            bool IsUser(string assigned)
            {
                var parts = assigned.Split('\\');
                return parts.Last().Equals(userParts.Last(), StringComparison.OrdinalIgnoreCase)
                    && (parts.Length == 1 || userParts.Length == 1 || parts[0].Equals(userParts[0], StringComparison.OrdinalIgnoreCase));
            }
            return FarmServers()
                .Where(s => s.AssignedTo.Users.Count + s.AssignedTo.Groups.Count == 0 || s.AssignedTo.Users.Any(IsUser))
                .Where(s => names.Length == 0 || names.Contains(s.Name, StringComparer.OrdinalIgnoreCase))
                .ToList();
        }

        /// <summary>The user's servers that load balancing may send him to.</summary>
        static List<Server> AvailableServers(string user, string serverNames) => ServersFor(user, serverNames).Where(s => s.LoadBalancingInformation.IsEnabled).ToList();

        /// <summary>One of the available servers, each in turn; null when there is none.</summary>
        static Server ChooseServer(string user, string serverNames)
        {
            var servers = AvailableServers(user, serverNames);
            return servers.Count == 0 ? null : servers[(Interlocked.Increment(ref choices) - 1) % servers.Count];
        }

        /// <summary>
        /// How the portal reaches a server (WebPortal.Common.Models.ServerAccessInfo): its web
        /// protocol, and the web port when RDP goes through it, else the RDP port. No reverse proxy:
        /// the farm's ReverseProxyConfiguration holds nothing.
        /// </summary>
        static object AccessInfo(Server server) => new
        {
            server.Hostname,
            ProcessedHostname = server.Hostname,
            IsReverseProxiedHostname = false,
            Port = (!server.LoadBalancingInformation.IsRDPortSameAsWeb ? server.RdpPort
                : server.LoadBalancingInformation.UseHttps ? server.HttpsPort : server.HttpPort).ToString(),
            WebProtocol = server.LoadBalancingInformation.UseHttps ? "https" : "http",
        };
    }
}
