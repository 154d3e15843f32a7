/*
 * Turns command-line arguments into options for either editing an existing .connect file or
 * generating a new one. TryParse collects every "-key value" pair into a case-insensitive
 * dictionary. The bare flag "-edit" takes no value and switches on EditMode. The dictionary then
 * goes to the matching validator. Errors come back through the out string rather than as
 * exceptions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace ClientGenerator.Helpers
{
    public class CommandLineOptions
    {
        public bool EditMode { get; set; }

        // Edit mode
        public string Path { get; set; }
        public string Output { get; set; }
        public string User { get; set; }
        public string Psw { get; set; }
        public string Domain { get; set; }
        public string Mode { get; set; }

        // Generate mode
        public string Name { get; set; }
        public string Location { get; set; }
        public string Cmd { get; set; }

        public static bool TryParse(string[] args, out CommandLineOptions options, out string error)
        {
            options = new CommandLineOptions();
            error = null;

            var dict = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            for (int i = 0; i < args.Length; i++)
            {
                string a = args[i];
                if (a.Equals("-edit", StringComparison.OrdinalIgnoreCase))
                {
                    options.EditMode = true;
                    continue;
                }
                // A dash token followed by any token takes it as its value, even if that token
                // also starts with "-". A trailing dash token or a bare word is ignored. Repeats
                // overwrite, so "-user a -user b" gives "b".
                if (a.StartsWith("-") && i + 1 < args.Length)
                {
                    // All leading dashes are removed, so "-path" and "--path" both map to "path".
                    string key = a.TrimStart('-');
                    string val = args[i + 1];
                    dict[key] = val;
                    i++;
                }
            }

            if (options.EditMode)
                return TryParseEditMode(dict, options, out error);

            return TryParseGenerationMode(args, dict, options, out error);
        }

        private static bool TryParseEditMode(Dictionary<string, string> dict, CommandLineOptions options, out string error)
        {
            error = null;

            // Checks run in order and the first failure returns its message; Path and Output are
            // set only once they pass.
            if (!dict.TryGetValue("path", out string path) || string.IsNullOrWhiteSpace(path))
            {
                error = "The -path parameter is required.";
                return false;
            }
            if (!path.EndsWith(".connect", StringComparison.OrdinalIgnoreCase))
            {
                error = "The -path parameter must end with .connect.";
                return false;
            }
            options.Path = path;

            if (!dict.TryGetValue("output", out string output) || string.IsNullOrWhiteSpace(output))
            {
                error = "The -output parameter is required.";
                return false;
            }
            if (!output.EndsWith(".connect", StringComparison.OrdinalIgnoreCase))
            {
                error = "The -output parameter must end with .connect.";
                return false;
            }
            options.Output = output;

            dict.TryGetValue("user", out string user);
            dict.TryGetValue("psw", out string psw);
            dict.TryGetValue("domain", out string domain);
            dict.TryGetValue("mode", out string mode);

            options.User = user;
            options.Psw = psw;
            options.Domain = domain;
            options.Mode = mode;

            // For example "-edit -path a.connect -output b.connect" alone fails here, since an
            // edit must change at least one field.
            if (new[] { user, psw, domain, mode }.All(string.IsNullOrWhiteSpace))
            {
                error = "At least one of the following parameters -user, -psw, -domain, or -mode is required.";
                return false;
            }

            // The mode comparison ignores case, so "RemoteApp" is accepted.
            if (!string.IsNullOrWhiteSpace(mode) &&
                !mode.Equals("remoteapp", StringComparison.OrdinalIgnoreCase) &&
                !mode.Equals("remotedesktop", StringComparison.OrdinalIgnoreCase))
            {
                error = "The -mode parameter must be 'remoteapp' or 'remotedesktop'.";
                return false;
            }

            return true;
        }

        private static bool TryParseGenerationMode(string[] args, Dictionary<string, string> dict, CommandLineOptions options, out string error)
        {
            error = null;

            // A missing or blank name becomes "Client-" plus the current local time as
            // yyyyMMddHHmmss, with the .connect extension.
            options.Name = dict.TryGetValue("name", out string nameVal) && !string.IsNullOrWhiteSpace(nameVal)
                ? nameVal
                : $"Client-{DateTime.Now:yyyyMMddHHmmss}.connect";

            // -location optionnel : defaut = bureau
            options.Location = dict.TryGetValue("location", out string locVal) && !string.IsNullOrWhiteSpace(locVal)
                ? locVal
                : Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);

            var sb = new StringBuilder();
            // Rebuilds the command from the raw args to keep their order, dropping -name and
            // -location with their values. For example, "-name x.connect -server s -user u" gives
            // "-server s -user u". Tokens are joined with single spaces and not re-quoted.
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i].Equals("-name", StringComparison.OrdinalIgnoreCase)
                 || args[i].Equals("-location", StringComparison.OrdinalIgnoreCase))
                {
                    i++; // skip value
                    continue;
                }
                sb.Append(args[i]).Append(' ');
            }
            options.Cmd = sb.ToString().TrimEnd();

            // Generation mode has no failing checks; content errors surface later when the command
            // string is parsed.
            return true;
        }
    }
}
