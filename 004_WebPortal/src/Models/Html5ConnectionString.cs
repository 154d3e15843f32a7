/*
 * Builds a JavaScript snippet that assigns connection parameters to window globals and sets the
 * page title, then packs it for transport. Get builds the snippet and then encodes it, while
 * ToString returns the unencoded form with plain credentials. Every string value passes through
 * JavaScriptStringEncode, so quotes and backslashes inside it are escaped within the single-quoted
 * literals.
 */
using System.Text;
using System.Web;

namespace WebPortal.Models
{
    public class Html5ConnectionString
    {
        public string Domain { get; set; } = "";
        public string Username { get; set; } = "";
        public string Password { get; set; } = "";
        public string Code { get; set; } = "";
        public string Server { get; set; } = "";
        public int Port { get; set; } = 3389;
        public int Webport { get; set; } = 3389;
        public string ApplicationName { get; set; } = "";
        public string ApplicationPath { get; set; } = "";
        public string ApplicationStartup { get; set; } = "";
        public string ApplicationCmdLine { get; set; } = "";

        public string Get(bool isEncryptionEnabled)
        {
            var cs = Build(isEncryptionEnabled);

            return Encode(cs);
        }

        private string Build(bool isEncryptionEnabled)
        {
            var cmdLine = HttpUtility.JavaScriptStringEncode(ApplicationCmdLine);
            // A command line that ends in a quote gets one extra escaped quote after encoding. For
            // input ending in '"', the encoded text ends in '\"' and another '\"' is appended, so
            // the JavaScript string ends with two quote characters.
            if (!string.IsNullOrEmpty(ApplicationCmdLine) && ApplicationCmdLine.EndsWith("\""))
            {
                cmdLine += "\\\"";
            }

            // A new Random is created on each call and yields a value from 0 to 999, which is
            // written into window.randomnum.
            var rand = new Random();
            int randomnum = rand.Next(0, 1000);

            var bld = new StringBuilder();
            bld.Append($"window.randomnum='{randomnum}';");
            if (!isEncryptionEnabled)
            {
                bld.Append($"window.domain='{HttpUtility.JavaScriptStringEncode(Domain)}';");
                bld.Append($"window.user='{HttpUtility.JavaScriptStringEncode(Username)}';");
                bld.Append($"window.pass='{HttpUtility.JavaScriptStringEncode(Password)}';");
            }
            else
            {
                // With encryption enabled, the encoded domain, user and password are each prefixed
                // with the literal characters '[-1'.
                bld.Append($"window.domain='[-1{HttpUtility.JavaScriptStringEncode(Domain)}';");
                bld.Append($"window.user='[-1{HttpUtility.JavaScriptStringEncode(Username)}';");
                bld.Append($"window.pass='[-1{HttpUtility.JavaScriptStringEncode(Password)}';");
            }
            bld.Append($"window.code='{HttpUtility.JavaScriptStringEncode(Code)}';");
            bld.Append($"window.server='{HttpUtility.JavaScriptStringEncode(Server)}';");
            bld.Append($"window.port='{Port}';");
            bld.Append($"window.webport='{Webport}';");
            bld.Append($"window.lang='as_browser';");
            // cmdline joins the path, the startup value and the command line with '|'. Only the
            // command line gets the extra quote handling above.
            bld.Append($"window.cmdline='{HttpUtility.JavaScriptStringEncode(ApplicationPath)}|{HttpUtility.JavaScriptStringEncode(ApplicationStartup)}|{cmdLine}';");
            bld.Append($"document.title='{HttpUtility.JavaScriptStringEncode(ApplicationName)}';");

            return bld.ToString();
        }

        /// <summary>
        /// URL-encodes the script, takes its UTF-8 bytes, Base64-encodes them and replaces each '='
        /// padding character with '_'. Example: a Base64 result ending in 'ZQ==' becomes 'ZQ__'.
        /// Empty input returns an empty string.
        /// </summary>
        private static string Encode(string input)
        {
            if (string.IsNullOrEmpty(input))
                return "";

            var escString = HttpUtility.UrlEncode(input);

            var escStringBytes = Encoding.UTF8.GetBytes(escString);
            var base64 = Convert.ToBase64String(escStringBytes);

            return base64.Replace("=", "_");
        }

        /// <summary>
        /// Always uses the unencrypted form, so the returned script contains the plain domain, user
        /// and password.
        /// </summary>
        public override string ToString()
        {
            return Build(false);
        }
    }
}
