/*
 * Runs ClientGenerator.exe's silent command line in a fresh installation per test and checks what
 * it writes: generating a client, editing an existing .connect file, and the exit codes and
 * messages for bad input. Decrypt turns a .connect file back into its option string and is shared
 * with the window tests, which compare their saved files through it. Generate produces the input
 * file that the edit tests start from.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// ClientGenerator.exe's silent command line, run from Main on the stand-in installation, with
    /// Windows' CryptoAPI played by the native stand-in stubs/native/advapi32.c.
    /// </summary>
    public class ClientGeneratorTests
    {
        const string Exe = "ClientGenerator.exe";

        static (int code, string output, string error) Run(ProductInstall install, string arguments)
        {
            // Standard error is read asynchronously while standard output is read to its end, so
            // neither redirected pipe can fill up and block the child. The child must end within
            // 60 seconds.
            using (var p = install.Start(Exe, arguments, redirect: true))
            {
                var error = p.StandardError.ReadToEndAsync();
                var output = p.StandardOutput.ReadToEnd();
                Assert.True(p.WaitForExit(60000), Exe + " did not end");
                return (p.ExitCode, output, error.Result);
            }
        }

        /// <summary>
        /// The options in a .connect file, decrypted as Windows' CryptoAPI documents it for the
        /// program's calls: AES-256-CBC, zero IV, PKCS#7, the key derived (CryptDeriveKey) from the
        /// MD5 hash of the program's pass-phrase; the text is UTF-16.
        /// </summary>
        internal static string Decrypt(string connectFile)
        {
            // Takes the second line of the file without its 0x prefix; a \r ending the header line
            // stays on the first line.
            var hex = File.ReadAllText(connectFile).Split('\n')[1].Substring(2);
            // Each pair of hex digits is one byte, so 32 digits make one 16-byte AES block.
            var cipher = Enumerable.Range(0, hex.Length / 2).Select(i => Convert.ToByte(hex.Substring(2 * i, 2), 16)).ToArray();
            using (var md5 = MD5.Create())
            using (var aes = Aes.Create())
            {
                var hash = md5.ComputeHash(Encoding.ASCII.GetBytes("Tune"));
                // Builds a 64-byte buffer of the 16-byte digest followed by zeros, with every byte
                // XORed with b.
                byte[] Pad(byte b) => Enumerable.Range(0, 64).Select(i => (byte)(b ^ (i < hash.Length ? hash[i] : 0))).ToArray();
                // Hashing the 0x36 buffer and the 0x5C buffer gives two 16-byte digests, which are
                // joined into the 32-byte AES-256 key.
                aes.Key = md5.ComputeHash(Pad(0x36)).Concat(md5.ComputeHash(Pad(0x5C))).ToArray();
                aes.IV = new byte[16];
                return Encoding.Unicode.GetString(aes.CreateDecryptor().TransformFinalBlock(cipher, 0, cipher.Length));
            }
        }

        static string Generate(ProductInstall install, string name)
        {
            var dir = Path.Combine(install.Dir, "clients");
            Directory.CreateDirectory(dir);
            // Generates with a server, port, user, password and domain. Exit code 0 and the
            // success line are both required before the path is returned.
            var (code, output, _) = Run(install, "-name " + name + " -location " + dir + " -server srv -port 3389 -user bob -psw secret -domain DOM");
            Assert.Equal(0, code);
            Assert.Contains("Process completed successfully.", output);
            return Path.Combine(dir, name);
        }

        [Fact]
        public void GenerateWritesTheOptionsEncryptedUnderTheVersionHeader()
        {
            using (var install = new ProductInstall())
            {
                var file = Generate(install, "c.connect");

                // Expects the header line, then one line of hex whose length is a whole number of
                // 16-byte blocks.
                Assert.Matches(@"^\[version2\]\r?\n0x([0-9A-F]{32})+$", File.ReadAllText(file));
                // The options come out in the program's own order, not in the order given on the
                // command line.
                Assert.Equal("-user bob -psw secret -server srv -port 3389 -domain DOM", Decrypt(file));
            }
        }

        [Fact]
        public void EditChangesTheGivenOptionsAndKeepsTheOthers()
        {
            using (var install = new ProductInstall())
            {
                var input = Generate(install, "in.connect");
                var output = Path.Combine(install.Dir, "clients", "out.connect");

                // The password containing a space is quoted for the command line. The edited
                // output holds it without quotes, and -mode remoteapp becomes -remoteapp on.
                var (code, text, _) = Run(install, "-edit -path " + input + " -output " + output + " -user alice -psw \"new pass\" -mode remoteapp");

                Assert.Equal(0, code);
                Assert.Contains("Process completed successfully.", text);
                Assert.Equal("-user alice -psw new pass -server srv -port 3389 -domain DOM -remoteapp on", Decrypt(output));
                // The input file is left as it was.
                Assert.Equal("-user bob -psw secret -server srv -port 3389 -domain DOM", Decrypt(input));
            }
        }

        [Fact]
        public void EditEndsWith2WhenTheInputIsMissingOrCannotBeRead()
        {
            using (var install = new ProductInstall())
            {
                var output = Path.Combine(install.Dir, "out.connect");
                // A missing input file ends the program with exit code 2.
                Assert.Equal(2, Run(install, "-edit -path " + Path.Combine(install.Dir, "missing.connect") + " -output " + output + " -user a").code);

                // Not a client encrypted with the program's key: the user is shown the decryption
                // error, and first, without AppControl.ini, that the configuration cannot be read.
                var input = Path.Combine(install.Dir, "bad.connect");
                // One well-formed block of hex that does not decrypt with the program's key.
                File.WriteAllText(input, "[version2]\n0x00112233445566778899AABBCCDDEEFF");
                File.Delete(Path.Combine(install.FilesPath, "AppControl.ini"));
                using (var p = install.Start(Exe, "-edit -path " + input + " -output " + output + " -user a"))
                {
                    var sw = Stopwatch.StartNew();
                    // Polls the process every half second for at most a minute, dismissing with
                    // Return each message box whose title matches, until the process exits.
                    while (!p.WaitForExit(500) && sw.ElapsedMilliseconds < 60000)
                    {
                        var box = ProductInstall.WaitForWindow("^(Error loading configuration|Decryption error)$", 2000);
                        if (box != null)
                            ProductInstall.PressKey(box, "Return");
                    }
                    Assert.True(p.HasExited);
                    Assert.Equal(2, p.ExitCode);
                }
                // A failed edit leaves no output file.
                Assert.False(File.Exists(output));
            }
        }

        [Theory]
        [InlineData("-edit -path IN -user a", "The -output parameter is required.")]
        [InlineData("-edit -path IN.txt -output OUT -user a", "The -path parameter must end with .connect.")]
        [InlineData("-edit -path IN -output OUT -mode desktop", "The -mode parameter must be 'remoteapp' or 'remotedesktop'.")]
        public void ArgumentErrorsShowTheErrorAndTheUsageAndEnd1(string arguments, string error)
        {
            using (var install = new ProductInstall())
            {
                var input = Path.Combine(install.Dir, "in.connect");
                var output = Path.Combine(install.Dir, "out.connect");

                // IN and OUT are replaced by real paths, and the input file is never created.
                var result = Run(install, arguments.Replace("IN", input).Replace("OUT", output));

                Assert.Equal(1, result.code);
                // Both the specific message and the usage text go to standard error, and the exit
                // code is 1.
                Assert.Contains(error, result.error);
                Assert.Contains("Usage :", result.error);
                Assert.False(File.Exists(output));
            }
        }
    }
}
