/*
 * Carries out the command-line edit and generate operations on .connect files. RunEdit decrypts an
 * existing file into the shared client, overrides fields given as non-blank options and saves to
 * the output path. RunGenerate parses the collected command string into a new client and saves it.
 * Both return exit codes: 0 on success, 2 for a missing file or unparsable content, and 1 for a
 * logged exception.
 */
using System;
using System.IO;
using log4net;

namespace ClientGenerator.Helpers
{
    internal static class SilentEditor
    {
        private static readonly ILog log = LogManager.GetLogger("SilentEditor");

        /// <summary>
        /// Shared by both runs: RunEdit loads into it and RunGenerate replaces it with a freshly
        /// parsed client.
        /// </summary>
        private static ConnectionClient connectionClient = new ConnectionClient();

        private static string userRDP6path =
            Path.Combine(Product.AppDataCommonDir, "RDP6");

        // Returns the exit code (0 = OK)
        public static int RunEdit(CommandLineOptions options)
        {
            try
            {
                if (!File.Exists(options.Path))
                {
                    log.Error("File not found : " + options.Path);
                    return 2;
                }

                if (LoadConnectionClient(options.Path, connectionClient))
                {
                    if (!string.IsNullOrWhiteSpace(options.User))
                        connectionClient.User = options.User;
                    if (!string.IsNullOrWhiteSpace(options.Psw))
                        connectionClient.Psw = options.Psw;
                    if (!string.IsNullOrWhiteSpace(options.Domain))
                        connectionClient.Domain = options.Domain;

                    if (!string.IsNullOrWhiteSpace(options.Mode))
                        connectionClient.Remoteapp = options.Mode.Equals("remoteapp", StringComparison.OrdinalIgnoreCase) ? "on" : "off";

                    SaveConnectionClient(options.Output, connectionClient);
                    return 0;
                }
                else
                {
                    return 2;
                }
            }
            catch (Exception ex)
            {
                log.Error(ex);
                return 1;
            }
        }

        public static int RunGenerate(CommandLineOptions options)
        {
            try
            {
                string cmd = options.Cmd;
                string nameVal = options.Name;
                string locVal = options.Location;


                ConnectionClient cc = new ConnectionClient();
                if (cc.ParseFileContent(cmd))
                {
                    connectionClient = cc;
                    // Falls back to the desktop when no location is set; the file name is used as
                    // given.
                    SaveConnectionClient(!string.IsNullOrWhiteSpace(locVal)
                        ? Path.Combine(locVal, nameVal)
                        : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), nameVal), connectionClient);
                    return 0;
                }
                return 2;
            }
            catch (Exception ex)
            {
                log.Error(ex);
                return 1;
            }
        }

        internal static bool LoadConnectionClient(string path, ConnectionClient client)
        {
            string encrypted = File.ReadAllText(path);
            // The password must match the one in SaveConnectionClient, or decryption fails.
            string cmd = AESEncryption.Decrypt(encrypted, "Tune");

            return client.ParseFileContent(cmd);
        }

        internal static void SaveConnectionClient(string outputPath, ConnectionClient client)
        {
            string cmd = AESEncryption.Encrypt(client.BuildFileContent(false), "Tune");
            // This header line is what ExtractHex discards when the file is loaded again.
            cmd = "[version2]" + Environment.NewLine + cmd;

            // The temporary file takes the output's file name inside the RDP6 folder; the folder
            // is created if absent.
            string tempPath = Path.Combine(userRDP6path, Path.GetFileName(outputPath));
            if (!Directory.Exists(Path.GetDirectoryName(tempPath)))
                Directory.CreateDirectory(Path.GetDirectoryName(tempPath));

            File.WriteAllText(tempPath, cmd);

            // An existing output file is overwritten, then the temporary copy is removed.
            File.Copy(tempPath, outputPath, overwrite: true);
            File.Delete(tempPath);
        }
    }
}
