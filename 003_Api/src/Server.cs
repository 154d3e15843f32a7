using System;
using System.Collections.Generic;
using System.Web;
using System.IO;
using System.Text.RegularExpressions;
using System.Net;
using System.IO.IsolatedStorage;
using Newtonsoft.Json;
using System.Threading.Tasks;

namespace Api
{
    public class Server
    {
        public string Name;
        public string Hostname;
        public LoadBalancingServerInformation LoadBalancingInformation = new LoadBalancingServerInformation();
        public ReverseProxyServerInformation ReverseProxyInformation = new ReverseProxyServerInformation();
        /// <summary>
        /// Holds one of the JoinStatus strings, and a new server starts as WaitingForResponse.
        /// </summary>
        public string JoinState = JoinStatus.WaitingForResponse;
        public string ApiVersion;
        public string ProductVersion;
        public int ApiPort = 19955;
        public int RdpPort = 3389;
        public int HttpPort = 80;
        public int HttpsPort = 443;
        /// <summary>
        /// Not public, so callers outside the assembly set it through SetKey, while Local fills it
        /// from the key file.
        /// </summary>
        protected internal string Key;
        public UsersAndGroups AssignedTo = new UsersAndGroups();

        public Server() { }

        /// <summary>
        /// The load-balancing and reverse-proxy values are copied into this instance's own nested
        /// objects, so later changes to them on the copy don't reach s. AssignedTo, by contrast,
        /// ends up as the same instance as s.AssignedTo.
        /// </summary>
        public Server(Server s)
        {
            Name = s.Name;
            Hostname = s.Hostname;
            LoadBalancingInformation.State = s.LoadBalancingInformation.State;
            LoadBalancingInformation.IsRDPortSameAsWeb = s.LoadBalancingInformation.IsRDPortSameAsWeb;
            LoadBalancingInformation.UseHttps = s.LoadBalancingInformation.UseHttps;
            JoinState = s.JoinState;
            ApiVersion = s.ApiVersion;
            ProductVersion = s.ProductVersion;
            ApiPort = s.ApiPort;
            RdpPort = s.RdpPort;
            HttpPort = s.HttpPort;
            HttpsPort = s.HttpsPort;
            Key = s.Key;
            // When s has no InternalName, one is derived from its Name by removing spaces and
            // lower-casing, so "Web Server 1" becomes "webserver1". That branch needs s.Name to be
            // non-null, or Replace throws.
            if (!string.IsNullOrEmpty(s.ReverseProxyInformation.InternalName))
            {
                ReverseProxyInformation.InternalName = s.ReverseProxyInformation.InternalName;
            }
            else
            {
                ReverseProxyInformation.InternalName = s.Name.Replace(" ", "").ToLowerInvariant();
            }
            ReverseProxyInformation.PrivateIp = s.ReverseProxyInformation.PrivateIp;
            AssignedTo = s.AssignedTo;
        }

        /// <summary>
        /// Uses only this instance's ApiPort and Name, always on the loopback address; Hostname is
        /// not read. As an async method, it stores any exception thrown below in the returned Task,
        /// so callers see the exception when they await it.
        /// </summary>
        public async Task ApplyApplicationsAsync(List<ApplicationIni> applications)
        {
            using (WebClient client = new ApiWebClient())
            {
                // The message is signed with the local server's key, read or created through
                // Local, before it is serialized, so the signature is part of the posted JSON.
                var message = new SignedMessage(JsonConvert.SerializeObject(applications));
                message.Sign(Server.Local);

                var response = ""; 
                try
                {
                    // Name is URL-encoded so it stays inside one path segment; for example, a name
                    // "srv 1" becomes the segment "srv+1".
                    string url = "http://127.0.0.1:" + ApiPort.ToString() + "/api/server/" + HttpUtility.UrlEncode(Name) + "/applications";
                    response = client.UploadString(url, JsonConvert.SerializeObject(message));
                }
                catch
                {
                    // Any failure of the upload, including an HTTP error status, becomes
                    // CannotContactServer, and the original exception is not kept.
                    throw new Exception.CannotContactServer();
                }

                Error e = null;
                Exception ex = null;
                try
                {
                    // A successful reply is the JSON literal true and false is an unspecified
                    // error. A non-boolean body falls to the catch, which then tries the Error and
                    // Exception shapes in turn.
                    if (!JsonConvert.DeserializeObject<bool>(response))
                    {
                        throw new Exception.UnspecifiedServerError();
                    }
                }
                catch (Exception.UnspecifiedServerError) { throw; }
                catch
                {
                    try
                    {
                        e = JsonConvert.DeserializeObject<Error>(response);
                    }
                    catch {
                        try
                        {
                            ex = JsonConvert.DeserializeObject<Exception>(response);
                        }
                        catch
                        {
                            throw new Exception.CannotProcessServerResponse();
                        }
                    }
                }
                // Inside Server, Exception names the nested Server.Exception, not
                // System.Exception, so both throws here raise Server.Exception types.
                if (e != null) { throw new Exception(e.Message); }
                if (ex != null) { throw ex; }
            }
        }

        public class UsersAndGroups
        {
            public List<string> Users = new List<string>();
            public List<string> Groups = new List<string>();
        }

        public static class LoadBalancingServerStatus
        {
            public readonly static string Enabled = "Enabled";
            public readonly static string Disabled = "Disabled";
        }

        public static class JoinStatus
        {
            public readonly static string Joined = "Joined";
            public readonly static string Refused = "Refused";
            public readonly static string WaitingForResponse = "WaitingForResponse";
            public readonly static string Unreachable = "Unreachable";
            public readonly static string NeedUpdate = "NeedUpdate";
        }

        /// <summary>
        /// Equality covers all three fields, and GetHashCode mixes the same three fields, so equal
        /// instances hash alike.
        /// </summary>
        public class LoadBalancingServerInformation: IEquatable<LoadBalancingServerInformation>
        {
            public string State = LoadBalancingServerStatus.Enabled;
            public bool IsRDPortSameAsWeb = true;
            public bool UseHttps = true;

            /// <summary>
            /// Derived from State and kept out of JSON because State already carries it. Any State
            /// other than exactly Enabled reads as false, and the setter writes one of the two
            /// status strings.
            /// </summary>
            [JsonIgnore]
            public bool IsEnabled
            {
                get
                {
                    return LoadBalancingServerStatus.Enabled.Equals(State);
                }
                set
                {
                    State = value ? LoadBalancingServerStatus.Enabled : LoadBalancingServerStatus.Disabled;
                }
            }

            public override bool Equals(object obj)
            {
                return Equals(obj as LoadBalancingServerInformation);
            }

            public bool Equals(LoadBalancingServerInformation other)
            {
                return other != null &&
                       State == other.State &&
                       IsRDPortSameAsWeb == other.IsRDPortSameAsWeb &&
                       UseHttps == other.UseHttps;
            }

            public override int GetHashCode()
            {
                var hashCode = 883233275;
                hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(State);
                hashCode = hashCode * -1521134295 + IsRDPortSameAsWeb.GetHashCode();
                hashCode = hashCode * -1521134295 + UseHttps.GetHashCode();
                return hashCode;
            }
        }

        /// <summary>
        /// Two instances are equal when both InternalName and PrivateIp match ordinally, and the
        /// hash is built from the same two strings.
        /// </summary>
        public class ReverseProxyServerInformation: IEquatable<ReverseProxyServerInformation>
        {
            public string InternalName;
            public string PrivateIp;

            public override bool Equals(object obj)
            {
                return Equals(obj as ReverseProxyServerInformation);
            }

            public bool Equals(ReverseProxyServerInformation other)
            {
                return other != null &&
                       InternalName == other.InternalName &&
                       PrivateIp == other.PrivateIp;
            }

            public override int GetHashCode()
            {
                var hashCode = -140306280;
                hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(InternalName);
                hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(PrivateIp);
                return hashCode;
            }
        }

        [JsonIgnore]
        public bool IsHostnameLocalhost
        {
            get
            {
                if (!string.IsNullOrEmpty(Hostname))
                {
                    if (Hostname.Equals("localhost", StringComparison.InvariantCultureIgnoreCase) ||
                        Regex.IsMatch(Hostname, @"^127\.(([0-9]|[1-9][0-9]|1[0-9][0-9]|2[0-4][0-9]|25[0-5])\.){2}([1-9]|[1-9][0-9]|1[0-9][0-9]|2[0-4][0-9]|25[0-4])$"))
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Builds a fresh Server on each access, so each read goes back to the key file and may
        /// create it. Ports and versions come from Product, not from any stored server.
        /// </summary>
        public static Server Local
        {
            get
            {
                return new Server {
                    Key = ReadKeyInSecureFile(),
                    Name = "local",
                    Hostname = "127.0.0.1",
                    ApiPort = Product.ApiPort,
                    ApiVersion = Product.ApiVersion,
                    ProductVersion = Product.ProductVersion,
                    RdpPort = Product.RdpPort,
                    HttpPort = Product.HTTPPort,
                    HttpsPort = Product.HTTPSPort
            };
            }
        }

        /// <summary>
        /// Reading Local forces the key to be read or generated, so this returns true whenever that
        /// key is non-empty; a failure while writing the key file throws instead.
        /// </summary>
        public static bool InitializeLocalServerKey()
        {
            return !string.IsNullOrEmpty(Server.Local.Key);
        }

        public void SetKey(string key)
        {
            Key = key;
        }

        private static string GetSecureFileName()
        {
            return Path.Combine(Product.InstallPath, "server.key");
        }

        /// <summary>
        /// Reads only the first line, and an unreadable file is treated like a missing one. An
        /// empty or missing key leads to a new key, which then overwrites the file.
        /// </summary>
        internal static string ReadKeyInSecureFile()
        {
            string key = null;
            if (File.Exists(GetSecureFileName()))
            {
                try
                {
                    using (StreamReader reader = new StreamReader(GetSecureFileName()))
                    {
                        key = reader.ReadLine();
                    }
                }
                catch { }
            }
            if (string.IsNullOrEmpty(key))
            {
                key = GenerateKey();
                WriteKeyInSecureFile(key);
            }
            return key;
        }

        private static void WriteKeyInSecureFile(string key)
        {
            // The file is created empty and its ACL is set before the key is written, so the key
            // is never written into the file with its inherited permissions.
            // SetAccessRuleProtection(true, false) stops inheritance without copying the inherited
            // rules, and the loop then drops the remaining explicit rules.
            File.CreateText(GetSecureFileName()).Close();
            var fileSecurity = new FileInfo(GetSecureFileName()).GetAccessControl();
            fileSecurity.SetAccessRuleProtection(true, false);
            var rules = fileSecurity.GetAccessRules(true, true, typeof(System.Security.Principal.NTAccount));
            foreach (System.Security.AccessControl.FileSystemAccessRule rule in rules)
            {
                fileSecurity.RemoveAccessRule(rule);
            }
            // Only two rules remain: full control for the current user, added here, and full
            // control for the built-in Administrators group, which SetAccessRule puts in place of
            // any existing rule for that group.
            var currentUser = System.Security.Principal.WindowsIdentity.GetCurrent().User;
            fileSecurity.AddAccessRule(new System.Security.AccessControl.FileSystemAccessRule(currentUser, System.Security.AccessControl.FileSystemRights.FullControl, System.Security.AccessControl.AccessControlType.Allow));
            fileSecurity.SetAccessRule(new System.Security.AccessControl.FileSystemAccessRule(new System.Security.Principal.SecurityIdentifier(System.Security.Principal.WellKnownSidType.BuiltinAdministratorsSid, null), System.Security.AccessControl.FileSystemRights.FullControl, System.Security.AccessControl.AccessControlType.Allow));
            new FileInfo(GetSecureFileName()).SetAccessControl(fileSecurity);
            // Opening the writer without append replaces the file's content with the single key
            // line.
            using (StreamWriter writer = new StreamWriter(GetSecureFileName()))
            {
                writer.WriteLine(key);
            }
        }

        private static string GenerateKey()
        {
            // 24 random bytes encode to exactly 32 Base64 characters with no padding, so removing
            // '=' changes nothing. Dropping '+' and '/' leaves only letters and digits, which can
            // make the key shorter than 32 characters.
            byte[] bytes = new byte[24];
            using (var rndCryptoServiceProvider = new System.Security.Cryptography.RNGCryptoServiceProvider())
                rndCryptoServiceProvider.GetBytes(bytes);
            return Convert.ToBase64String(bytes).Replace("=", "").Replace("+", "").Replace("/", "");
        }

        /// <summary>
        /// Returns Name, which is what lists and string formatting show for a server.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// A failure of a call to a server, with the message the server or the call gave.
        /// </summary>
        public class Exception : System.Exception
        {
            /// <summary>
            /// Each nested subclass passes a fixed message to this constructor, and
            /// ApplyApplicationsAsync also uses it directly for an error text parsed from a reply.
            /// </summary>
            public Exception(string message) : base(message) { }

            public class CannotContactServer : Exception
            {
                public CannotContactServer() : base("Cannot contact server") { }
            }

            public class UnspecifiedServerError : Exception
            {
                public UnspecifiedServerError() : base("Unspecified server error") { }
            }

            public class CannotProcessServerResponse : Exception
            {
                public CannotProcessServerResponse() : base("Cannot process server response") { }
            }
        }
    }
}
