/*
 * Program entry that chooses between console and GUI operation. It sets the working directory to
 * the executable's folder and configures log4net from the application config file, which is
 * watched for changes. Any argument switches to silent mode: options are parsed, the edit or
 * generate run happens, and the process exits with its code. A parse failure prints the error and
 * usage and exits with 1. Without arguments, the PIN check runs before MainForm starts.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using ClientGenerator.Helpers;
using log4net;

namespace ClientGenerator
{
    static class Program
    {
        private static readonly ILog log = LogManager.GetLogger("Program");

        [STAThread]
        static void Main(string[] args)
        {
            // Relative paths used later resolve against the executable's folder, whatever
            // directory it was launched from.
            Directory.SetCurrentDirectory(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));

            log4net.Config.XmlConfigurator.ConfigureAndWatch(new FileInfo(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile));
            log.Info("===== Starting Client Generator =====");

            if (args.Length > 0)
            {
                ConsoleHelper.EnsureConsole();
                Console.WriteLine("=== ClientGenerator - Silent Mode ===");

                if (CommandLineOptions.TryParse(args, out var options, out var error))
                {
                    int code = options.EditMode
                        ? SilentEditor.RunEdit(options)
                        : SilentEditor.RunGenerate(options);

                    if (code == 0)
                        Console.WriteLine("Process completed successfully.");
                    else
                        Console.WriteLine($"Process finished with errors (exit code {code}).");

                    // The prompt is released before Environment.Exit because that call does not
                    // return.
                    ConsoleHelper.ReleasePrompt();
                    Environment.Exit(code);
                }
                else
                {
                    Console.Error.WriteLine($"Erreur : {error}");
                    Console.Error.WriteLine(GetUsage());
                    ConsoleHelper.ReleasePrompt();
                    Environment.Exit(1);
                }
            }
            else
            {
                // GUI Mode
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                PinCodeEntryForm.CheckPinCode();
                Application.Run(new MainForm());
            }
        }

        /// <summary>
        /// Shows both forms: edit with its required paths and optional overrides, and generate with
        /// its name, location and passthrough options.
        /// </summary>
        private static string GetUsage()
        {
            return
@"Usage :
  ClientGenerator.exe -edit -path ""input file path"" -output ""output file path"" [-user user] [-psw psw] [-domain domain] [-mode remoteapp|remotedesktop]

  ClientGenerator.exe -name ""clientname.connect"" [-location ""output folder""] -server my.server.com -user login -psw password [...]";
        }
    }
}
