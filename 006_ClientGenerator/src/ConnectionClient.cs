using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace ClientGenerator
{
    /// <summary>
    /// The options of a connection client, as the .connect file and the Expert page hold them: one
    /// line of "-name value" pairs, e.g. "-user bob -psw secret -server my.server.com". A value runs
    /// up to the next " -", so it may hold spaces. Options without a member of their own are kept
    /// and written back after the others.
    /// </summary>
    class ConnectionClient
    {
        /// <summary>The options with a member, in the order they are written.</summary>
        static readonly string[] Names =
        {
            "user", "psw", "server", "port", "domain", "remoteapp", "apppath",
            "lock", "serial", "timelimit", "gatewayhostname", "gatewayusagemethod", "useasrdg",
            "doloadbalancing", "portloadbalancing",
            "disk", "selectdisk", "prt", "preview", "prtdefault", "prtdefaultsystem", "pagescaling"
        };

        /// <summary>What a member holds while its option is not given: the security options are off, every disk is chosen.</summary>
        static readonly Dictionary<string, string> Defaults = new Dictionary<string, string>
        {
            { "lock", "off" }, { "serial", "off" }, { "timelimit", "0" }, { "useasrdg", "off" }, { "doloadbalancing", "0" },
            { "selectdisk", "all" }
        };

        // The options given, by name, and the names without a member in the order they came.
        readonly Dictionary<string, string> _options = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        readonly List<string> _otherNames = new List<string>();

        public string User { get { return Get("user"); } set { Set("user", value); } }
        public string Psw { get { return Get("psw"); } set { Set("psw", value); } }
        public string Server { get { return Get("server"); } set { Set("server", value); } }
        public string Port { get { return Get("port"); } set { Set("port", value); } }
        public string Domain { get { return Get("domain"); } set { Set("domain", value); } }
        /// <summary>"on" for a RemoteApp session, "off" for a remote desktop.</summary>
        public string Remoteapp { get { return Get("remoteapp"); } set { Set("remoteapp", value); } }
        /// <summary>app_path|start_directory_path|command_line_option</summary>
        public string AppPath { get { return Get("apppath"); } set { Set("apppath", value); } }
        /// <summary>The PC name the client is locked to, or "off".</summary>
        public string Lock { get { return Get("lock"); } set { Set("lock", value); } }
        /// <summary>The drive serial number the client is locked to, or "off".</summary>
        public string Serial { get { return Get("serial"); } set { Set("serial", value); } }
        /// <summary>Days of use from the first one, "0" for no limit.</summary>
        public string TimeLimit { get { return Get("timelimit"); } set { Set("timelimit", value); } }
        public string RDGServerName { get { return Get("gatewayhostname"); } set { Set("gatewayhostname", value); } }
        public string GatewayUsageMethod { get { return Get("gatewayusagemethod"); } set { Set("gatewayusagemethod", value); } }
        /// <summary>"on" to use the targeted server as Remote Desktop Gateway.</summary>
        public string UseAsRdg { get { return Get("useasrdg"); } set { Set("useasrdg", value); } }
        /// <summary>"1" to use the Gateway with load balancing, else "0".</summary>
        public string DoLoadBalancing { get { return Get("doloadbalancing"); } set { Set("doloadbalancing", value); } }
        public string PortLoadBalancing { get { return Get("portloadbalancing"); } set { Set("portloadbalancing", value); } }
        /// <summary>"on" to map the local disks.</summary>
        public string Disk { get { return Get("disk"); } set { Set("disk", value); } }
        /// <summary>The mapped disks, e.g. "C:, D:"; "all" for every disk.</summary>
        public string SelectDisk { get { return Get("selectdisk"); } set { Set("selectdisk", value); } }
        /// <summary>"on" to map the local printers.</summary>
        public string Prt { get { return Get("prt"); } set { Set("prt", value); } }
        public string Preview { get { return Get("preview"); } set { Set("preview", value); } }
        public string PrtDefault { get { return Get("prtdefault"); } set { Set("prtdefault", value); } }
        public string PrtDefaultSystem { get { return Get("prtdefaultsystem"); } set { Set("prtdefaultsystem", value); } }
        /// <summary>"noscale", "fit" or "shrink".</summary>
        public string PageScaling { get { return Get("pagescaling"); } set { Set("pagescaling", value); } }

        string Get(string name)
        {
            string value;
            if (_options.TryGetValue(name, out value) || Defaults.TryGetValue(name, out value))
                return value;
            return "";
        }

        void Set(string name, string value)
        {
            _options[name] = (value ?? "").Trim();
        }

        /// <summary>
        /// Takes the options of the text in place of the ones held. Returns false, keeping them,
        /// when the text is empty or does not start with an option.
        /// </summary>
        public bool ParseFileContent(string content)
        {
            content = (content ?? "").Trim();
            if (!Regex.IsMatch(content, @"^-\S"))
                return false;

            _options.Clear();
            _otherNames.Clear();
            // Options start at a "-" after white space: a formatted text (one option a line) reads the same.
            foreach (string option in Regex.Split(" " + content, @"\s+-(?=\S)").Skip(1))
            {
                string[] parts = Regex.Split(option, @"\s+");
                string name = parts[0];
                if (!Names.Contains(name, StringComparer.OrdinalIgnoreCase) && !_options.ContainsKey(name))
                    _otherNames.Add(name);
                Set(name, option.Substring(name.Length));
            }
            return true;
        }

        /// <summary>
        /// The options given, in a fixed order; with allOptions (the Expert page) also those left
        /// at their default, so that every one can be edited. Both read back to the same client.
        /// </summary>
        public string BuildFileContent(bool allOptions)
        {
            var content = new StringBuilder();
            foreach (string name in Names.Concat(_otherNames))
            {
                if (allOptions || _options.ContainsKey(name))
                {
                    string value = Get(name);
                    content.Append(" -").Append(name).Append(value.Length > 0 ? " " + value : "");
                }
            }
            return content.ToString().TrimStart();
        }
    }
}
