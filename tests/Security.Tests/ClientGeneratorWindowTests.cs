/*
 * Drives ClientGenerator.exe's window through xdotool in a fresh installation per test. Helpers
 * find an X window by its name, click it, send keys and type into it, and work the file dialog to
 * open and save clients. Each test prepares the installation (PIN hash, printer driver key,
 * language files), works the pages, and compares the saved file, decrypted with
 * ClientGeneratorTests.Decrypt, against the expected option string. The fixed sleeps after each
 * action give the program time to react before the next lookup, and Terminate ends the program at
 * the close of each test.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// ClientGenerator.exe started from Main without arguments: the PIN gate, then the window and
    /// its pages, driven with xdotool. Mono gives each control an X window named after its text at
    /// the time it is made, so controls are found by their (translated or placeholder) text.
    /// </summary>
    public class ClientGeneratorWindowTests
    {
        const string Exe = "ClientGenerator.exe";
        /// <summary>A menu entry of the main window.</summary>
        const string MainWindow = "^Printers && drives$";

        /// <summary>
        /// Polls xdotool search every 200 ms and returns the first visible window id whose name
        /// matches, or null once the timeout has passed. With a timeout of 0 the do-while still
        /// looks once.
        /// </summary>
        static string Find(string namePattern, int timeoutMs = 20000)
        {
            var sw = Stopwatch.StartNew();
            do
            {
                var id = ProductInstall.Exec("xdotool", "search --onlyvisible --name " + ProductInstall.Quote(namePattern), false)
                    .Split('\n').FirstOrDefault(l => l.Trim().Length > 0);
                if (id != null)
                    return id.Trim();
                Thread.Sleep(200);
            } while (sw.ElapsedMilliseconds < timeoutMs);
            return null;
        }

        /// <summary>Clicks in the window, or at a place given from its top left corner.</summary>
        static void Click(string namePattern, int x = 5, int y = 5)
        {
            var window = Find(namePattern);
            Assert.True(window != null, "no window " + namePattern);
            // The coordinates are relative to the found window, and the pause lets the click take
            // effect before the next lookup.
            ProductInstall.Exec("xdotool", "mousemove --window " + window + " " + x + " " + y + " click 1", false);
            Thread.Sleep(700);
        }

        /// <summary>Keys sent to a window of the program go to its focused control.</summary>
        static void Key(string namePattern, string keys)
        {
            ProductInstall.Exec("xdotool", "key --window " + Find(namePattern) + " " + keys, false);
            Thread.Sleep(700);
        }

        /// <summary>Types text; capitals and ':' are sent with Shift, which xdotool type leaves out.</summary>
        static void Type(string namePattern, string text)
        {
            var window = Find(namePattern);
            // The capturing group keeps each capital letter or colon as its own part. For example,
            // "Ab:c" splits into A, b, :, c once empty parts are dropped, which are sent as
            // shift+a, type b, shift+colon, type c.
            foreach (var part in System.Text.RegularExpressions.Regex.Split(text, "([A-Z:])").Where(p => p.Length > 0))
            {
                if (part == ":" || char.IsUpper(part[0]))
                    ProductInstall.Exec("xdotool", "key --window " + window + " shift+" + (part == ":" ? "colon" : part.ToLowerInvariant()), false);
                else
                    ProductInstall.Exec("xdotool", "type --window " + window + " -- " + ProductInstall.Quote(part), false);
            }
            Thread.Sleep(500);
        }

        /// <summary>Opens or saves (button "Open" or "Save") through the file dialog.</summary>
        static void FileDialog(string button, string path)
        {
            // Selecting all before typing replaces whatever name the dialog suggests.
            Click("^" + button + "$");
            Key("^File name:$", "ctrl+a");
            Type("^File name:$", path);
            Key("^File name:$", "Return");
            // Waits up to 50 x 200 ms for the dialog to close, with each check a single lookup.
            for (int i = 0; i < 50 && Find("^File name:$", 0) != null; i++)
                Thread.Sleep(200);
        }

        static string Generate(ProductInstall install, string options)
        {
            var dir = Path.Combine(install.Dir, "clients");
            Directory.CreateDirectory(dir);
            // Generates a client silently with the given options, as the starting point for tests
            // that open one.
            Assert.Equal(0, install.Run(Exe, "-name a.connect -location " + dir + " " + options));
            return Path.Combine(dir, "a.connect");
        }

        static string Saved(ProductInstall install, string name)
        {
            var path = Path.Combine(install.Dir, "clients", name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            FileDialog("Save", path);
            // Saving may finish after the dialog closes, so the file is awaited for up to 10
            // seconds before it is decrypted.
            for (int i = 0; i < 50 && !File.Exists(path); i++)
                Thread.Sleep(200);
            Assert.True(File.Exists(path), "not saved: " + path);
            return ClientGeneratorTests.Decrypt(path);
        }

        static void SetPinCode(ProductInstall install, string pinCode)
        {
            string hash;
            // The PIN is stored as the upper-case hex of the SHA-256 hash of its UTF-8 bytes.
            using (var sha = SHA256.Create())
                hash = string.Concat(sha.ComputeHash(Encoding.UTF8.GetBytes(pinCode)).Select(b => b.ToString("X2")));
            // The registry value admp is held as values.xml in a directory tree under the
            // installation that follows the key path.
            var key = Path.Combine(install.Dir, "registry", "LocalMachine", "software", "digital river", "hashes");
            Directory.CreateDirectory(key);
            File.WriteAllText(Path.Combine(key, "values.xml"), "<values>\n<value name=\"admp\"\ntype=\"string\">" + hash + "</value>\n</values>\n");
        }

        [Fact]
        public void ThePinCodeSetIsAskedBeforeTheWindow()
        {
            using (var install = new ProductInstall())
            {
                using (var p = install.Start(Exe))
                {
                    // Without a PIN set, the main window opens straight away.
                    Assert.NotNull(Find(MainWindow));
                    ProductInstall.Terminate(p);
                }

                SetPinCode(install, "2468");
                using (var p = install.Start(Exe))
                {
                    Type("^Administrator PIN code:$", "2468");
                    Key("^Administrator PIN code:$", "Return");
                    Assert.NotNull(Find(MainWindow));
                    ProductInstall.Terminate(p);
                }
                // A wrong PIN followed by Return, or Escape, must end the program with exit code 1
                // instead of opening the window.
                foreach (var keys in new[] { "1 3 5 7 Return", "Escape" })
                    using (var p = install.Start(Exe))
                    {
                        Key("^Administrator PIN code:$", keys);
                        Assert.True(p.WaitForExit(20000), "the program goes on after " + keys);
                        Assert.Equal(1, p.ExitCode);
                    }
            }
        }

        [Fact]
        public void AnOpenedClientIsShownOnEveryPage()
        {
            using (var install = new ProductInstall())
            {
                // The options touch every page: disks, lock, serial, time limit, gateway and load
                // balancing.
                var file = Generate(install, "-user bob -server srv -lock pc7 -serial 1234 -timelimit 30 -useasrdg on -gatewayhostname gw.example -doloadbalancing 1 -portloadbalancing 8443 -disk on -selectdisk C:, E: -prt on");
                using (var p = install.Start(Exe))
                {
                    FileDialog("Open", file);

                    // The selected disks show on the page the window opens on.
                    Assert.NotNull(Find("^C:, E:$"));
                    Click("^Security$");
                    // Single lookups are enough here, since the Security page is already shown.
                    foreach (var value in new[] { "pc7", "1234", "30", "gw.example", "8443" })
                        Assert.True(Find("^" + value + "$", 0) != null, value + " not shown");
                    Click("^Expert$");
                    // The Expert page shows the whole line, with -psw empty because none was
                    // given.
                    Assert.NotNull(Find("^-user bob -psw -server srv .* -lock pc7 -serial 1234 -timelimit 30 -gatewayhostname gw.example .*-selectdisk C:, E: -prt on ", 0));
                    ProductInstall.Terminate(p);
                }
            }
        }

        [Fact]
        public void TheExpertPageAppliesTheOptionsTypedOrRefusesThem()
        {
            // The options' text box is under this title.
            const string TextBelow = "^Edit Parameters$";
            using (var install = new ProductInstall())
            using (var p = install.Start(Exe))
            {
                Click("^Expert$");
                // One option a line, applied as one line.
                Click("^Format$");
                Click("^Apply$");
                Key("^OK$", "Return");

                Click("^Raw$");
                // Clicks into the text box 150 pixels below the top left corner of the title's
                // window.
                Click(TextBelow, 20, 150);
                Key(TextBelow, "ctrl+a");
                Type(TextBelow, "-user carol -lock pc9 -timelimit 7");
                // ctrl+s applies the typed line, as the Security page then shows pc9 and 7.
                Key(TextBelow, "ctrl+s");
                Click("^Security$");
                Assert.NotNull(Find("^pc9$", 0));
                Assert.NotNull(Find("^7$", 0));

                Click("^Expert$");
                Click(TextBelow, 20, 150);
                Key(TextBelow, "ctrl+a");
                // An option without its leading dash is refused with an Error box, and the options
                // applied earlier stay in force.
                Type(TextBelow, "carol");
                Click("^Apply$");
                Key("^Error$", "Return");

                // The saved client adds -serial off and -selectdisk all to what was applied.
                Assert.Equal("-user carol -lock pc9 -serial off -timelimit 7 -selectdisk all", Saved(install, "e.connect"));
                ProductInstall.Terminate(p);
            }
        }

        [Fact]
        public void ThePrintersAndDrivesPageWritesTheClient()
        {
            using (var install = new ProductInstall())
            {
                // The Universal Printer's driver is installed.
                Directory.CreateDirectory(Path.Combine(install.Dir, "registry", "LocalMachine", "software", "softland", "novapdf 11"));
                using (var p = install.Start(Exe))
                {
                    Click("^Disks$");
                    Click("^Clear$");
                    // Opens the control named after the text it was made with, which starts with
                    // A:, B:; B: and C: are then picked, and Escape closes it.
                    Click("^A:, B:, ");
                    Click("^B:$");
                    Click("^C:$");
                    Key("^C:$", "Escape");
                    Click("^Printers$");
                    // The Universal Printer's action and scaling are offered while C: is used.
                    Click("^Print on the default printer$");
                    Click("^Fit pages to the printable area$");
                    // The saved options hold the chosen disks and the printer choices.
                    Assert.Equal("-lock off -serial off -disk on -selectdisk B:, C: -prt on -prtdefault on -pagescaling fit", Saved(install, "p.connect"));

                    // No disk chosen stays so when the client is opened again.
                    Click("^Clear$");
                    // After Clear, -selectdisk is written with no value.
                    Assert.Contains("-selectdisk -prt on", Saved(install, "none.connect"));
                    // Reopening that file and saving it again must keep the empty selection rather
                    // than fall back to all.
                    FileDialog("Open", Path.Combine(install.Dir, "clients", "none.connect"));
                    Assert.Contains("-selectdisk -prt on", Saved(install, "none2.connect"));
                    ProductInstall.Terminate(p);
                }
            }
        }

        [Fact]
        public void TheSecurityPageWritesTheClient()
        {
            using (var install = new ProductInstall())
            using (var p = install.Start(Exe))
            {
                Click("^Security$");
                Click("^Lock on the PC name$");
                // The PC name field first shows the machine's name; it is clicked, selected and
                // replaced by pc9.
                Click("^" + System.Text.RegularExpressions.Regex.Escape(Environment.MachineName) + "$");
                Key("^Lock on the PC name$", "ctrl+a");
                Type("^Lock on the PC name$", "pc9");
                // Checking this shows the serial in a window whose name is only digits, and that
                // name is read below to build the expected line.
                Click("^Lock on the disk serial number$");
                // The serial number of the volume holding the program.
                var serial = ProductInstall.Exec("xdotool", "getwindowname " + Find("^[0-9]+$", 0)).Trim();
                Click("^Time limit$");
                // Tab moves from the check box to the field beside it.
                Key("^Time limit$", "Tab");
                Type("^Time limit$", "30");
                Click("^Targeted Remote Desktop server$");
                Key("^Targeted Remote Desktop server$", "Tab");
                Type("^Targeted Remote Desktop server$", "gw.example");
                // Without a valid licence the load balancing stays open.
                Click("^Use load balancing$");
                Key("^Use load balancing$", "Tab");
                Type("^Use load balancing$", "8443");

                // The expected line fixes the program's option order, which differs from the order
                // in which the fields were filled.
                Assert.Equal("-lock pc9 -serial " + serial + " -timelimit 30 -gatewayhostname gw.example -useasrdg on -doloadbalancing 1 -portloadbalancing 8443 -selectdisk all", Saved(install, "s.connect"));
                ProductInstall.Terminate(p);
            }
        }

        [Fact]
        public void ASavedClientIsOneTheSilentEditReadsBack()
        {
            using (var install = new ProductInstall())
            {
                var file = Generate(install, "-user bob -psw secret -server srv -lock pc7 -serial off -disk on -selectdisk C: -prt on -preview on -prtdefault off -prtdefaultsystem off -pagescaling shrink");
                string saved;
                using (var p = install.Start(Exe))
                {
                    FileDialog("Open", file);
                    saved = Saved(install, "b.connect");
                    ProductInstall.Terminate(p);
                }
                // Opening a generated client and saving it unchanged must reproduce its option
                // string exactly.
                Assert.Equal(ClientGeneratorTests.Decrypt(file), saved);

                var output = Path.Combine(install.Dir, "clients", "c.connect");
                // The silent edit reads the file saved from the window and changes only the user.
                Assert.Equal(0, install.Run(Exe, "-edit -path " + Path.Combine(install.Dir, "clients", "b.connect") + " -output " + output + " -user alice"));
                Assert.Equal(saved.Replace("-user bob", "-user alice"), ClientGeneratorTests.Decrypt(output));
            }
        }

        [Fact]
        public void TheTextsAreTheInstallationsLanguage()
        {
            using (var install = new ProductInstall())
            {
                // A language file with a V19 section and three texts, selected by lang in the
                // localisation section of AppControl.ini.
                File.WriteAllText(Path.Combine(install.FilesPath, "langfr.ini"), "[V19]\r\nConnectionClientGenerator=Generateur de clients\r\nDisks=Disques\r\nLockOnPcName=Verrouiller sur le poste\r\n", Encoding.Unicode);
                File.WriteAllText(Path.Combine(install.FilesPath, "AppControl.ini"), "[localisation]\r\nlang=langfr.ini\r\n");
                using (var p = install.Start(Exe))
                {
                    Assert.NotNull(Find("^Generateur de clients$"));
                    Assert.NotNull(Find("^Disques$", 0));
                    Click("^Security$");
                    Assert.NotNull(Find("^Verrouiller sur le poste$", 0));
                    ProductInstall.Terminate(p);
                }

                // Without a language set, the system's: Korean, or Chinese with its upper-case region.
                File.WriteAllText(Path.Combine(install.FilesPath, "langkr.ini"), "[V19]\r\nConnectionClientGenerator=Hangul\r\n", Encoding.Unicode);
                File.WriteAllText(Path.Combine(install.FilesPath, "langch.ini"), "[V19]\r\nConnectionClientGenerator=Hanzi\r\n", Encoding.Unicode);
                // An empty lang leaves the choice to the locale the process is started with.
                File.WriteAllText(Path.Combine(install.FilesPath, "AppControl.ini"), "[localisation]\r\nlang=\r\n");
                // ko_KR is expected to pick langkr.ini and zh_CN to pick langch.ini, each
                // recognised by its window title.
                foreach (var (culture, title) in new[] { ("ko_KR.UTF-8", "^Hangul$"), ("zh_CN.UTF-8", "^Hanzi$") })
                    using (var p = install.Start(Exe, "", culture))
                    {
                        Assert.NotNull(Find(title));
                        ProductInstall.Terminate(p);
                    }
            }
        }
    }
}
