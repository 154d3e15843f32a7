/*
 * Runs SendToClientManager.exe in a fresh ProductInstall for each test. Each test first writes a
 * downloadlist.txt of "Kind|path" lines (with a third field for Path) into the session folder. It
 * then checks where the files landed under the install's tsclient folder, which Client reaches,
 * and whether the list and the server files were kept. Tests that open a dialog find it by title
 * with WaitForWindow and answer it with PressKey, so they need the X display that xdotool uses.
 * Each install is disposed at the end of its test, which removes its temp folder and everything
 * the program wrote.
 */
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Xunit;

namespace Security.Tests
{
    /// <summary>SendToClientManager.exe run from Main on a download list it finds in its session folder.</summary>
    public class SendToClientManagerTests
    {
        /// <summary>
        /// File name only: ProductInstall.Start joins it to the test output folder and runs it
        /// through mono-run.sh.
        /// </summary>
        const string Exe = "SendToClientManager.exe";

        /// <summary>
        /// File.WriteAllLines replaces any list already there. The Custom test relies on this when
        /// it writes its second, one-line list. The path must match ListPath.
        /// </summary>
        static void WriteList(ProductInstall install, params string[] lines)
        {
            File.WriteAllLines(Path.Combine(install.SessionFolder, "downloadlist.txt"), lines);
        }

        /// <summary>
        /// Same path that WriteList writes; tests use it to check whether the program deleted or
        /// kept the list.
        /// </summary>
        static string ListPath(ProductInstall install) => Path.Combine(install.SessionFolder, "downloadlist.txt");

        /// <summary>
        /// Six lines: four valid kinds, one unknown kind and one missing file. The run must still
        /// end with exit code 0, having sent the four valid lines and skipped the other two.
        /// </summary>
        [Fact]
        public void EveryLineIsSentBadLinesSkippedAndTheListDeleted()
        {
            using (var install = new ProductInstall())
            {
                var a = install.Server("a.txt", "one");
                var b = install.Server("b.txt", "two");
                install.Server(Path.Combine("folderA", "sub", "c.txt"), "three");
                // Server is called again without content only to get the path. Two
                // GetDirectoryName steps turn srv/folderA/sub/c.txt into srv/folderA, so the
                // Download line names the top folder.
                var folder = Path.GetDirectoryName(Path.GetDirectoryName(install.Server(Path.Combine("folderA", "sub", "c.txt"))));
                // The trailing slash makes Server create srv/target itself as a directory, because
                // GetDirectoryName drops only the empty last part; the returned path keeps the
                // slash.
                var target = install.Server("target/");
                // An older a.txt already sits on the client Desktop; the later check that it reads
                // "one" shows that a Desktop line overwrites an existing file.
                File.WriteAllText(install.Client("C/Users/user/Desktop/a.txt"), "old");
                WriteList(install,
                    "Desktop|" + a,
                    "MyDocuments|" + b,
                    "Download|" + folder,
                    "Path|" + b + "|" + target,
                    "Bogus|" + a,
                    "Desktop|" + install.Server("missing.txt"));

                Assert.Equal(0, install.Run(Exe));

                Assert.Equal("one", File.ReadAllText(install.Client("C/Users/user/Desktop/a.txt")));
                Assert.Equal("two", File.ReadAllText(install.Client("C/Users/user/Documents/b.txt")));
                Assert.Equal("two", File.ReadAllText(Path.Combine(target, "b.txt")));
                // A Download of a folder yields WebFile/folderA.zip. Entry names are compared with
                // backslashes turned into slashes, so either separator passes.
                using (var zip = ZipFile.OpenRead(install.Client("WebFile/folderA.zip")))
                    Assert.Contains(zip.Entries, e => e.FullName.Replace('\\', '/') == "folderA/sub/c.txt");
                // Only a.txt is on the Desktop: the missing.txt line left no file, and the
                // overwrite made no renamed copy.
                Assert.Equal(new[] { "a.txt" }, Directory.GetFiles(install.Client("C/Users/user/Desktop")).Select(Path.GetFileName));
                Assert.False(File.Exists(ListPath(install)));
                // Without the AppControl.ini option the server files stay.
                Assert.True(File.Exists(a) && File.Exists(b));
            }
        }

        /// <summary>
        /// AppControl.ini is written as UTF-16 with the option set to yes; one file and one folder
        /// are then sent to the Desktop.
        /// </summary>
        [Fact]
        public void SentFilesAreDeletedFromTheServerWhenAppControlIniSaysSo()
        {
            using (var install = new ProductInstall())
            {
                File.WriteAllText(Path.Combine(install.FilesPath, "AppControl.ini"),
                    "[Security]\r\nfiletransfer-servertopc-deletefileaftertransfer=yes\r\n", Encoding.Unicode);
                var a = install.Server("a.txt", "one");
                // folder is srv/folderB, the directory holding d.txt.
                var folder = Path.GetDirectoryName(install.Server(Path.Combine("folderB", "d.txt"), "four"));
                WriteList(install, "Desktop|" + a, "Desktop|" + folder);

                Assert.Equal(0, install.Run(Exe));

                Assert.True(File.Exists(install.Client("C/Users/user/Desktop/a.txt")));
                // A folder sent to the Desktop is zipped into the Desktop itself, not into WebFile
                // as with a Download line.
                Assert.True(File.Exists(install.Client("C/Users/user/Desktop/folderB.zip")));
                Assert.False(File.Exists(a));
                // Zipped folders stay on the server.
                Assert.True(Directory.Exists(folder));
            }
        }

        /// <summary>
        /// Two Custom lines open a single Browse For Folder dialog whose choice serves both. A
        /// second run with one line is then cancelled with Escape.
        /// </summary>
        [Fact]
        public void CustomLinesAskOnceForAFolderAndCancelSendsNothing()
        {
            using (var install = new ProductInstall())
            {
                var a = install.Server("a.txt", "one");
                var b = install.Server("b.txt", "two");

                WriteList(install, "Custom|" + a, "Custom|" + b);
                using (var p = install.Start(Exe))
                {
                    // The dialog starts on \\tsclient\, the client's drives; OK takes it.
                    var dialog = ProductInstall.WaitForWindow("^Browse For Folder$");
                    Assert.NotNull(dialog);
                    // PressKey repeats Return up to ten times until the dialog window is gone; the
                    // next line then gives the program 30 seconds to exit.
                    ProductInstall.PressKey(dialog, "Return");
                    Assert.True(p.WaitForExit(30000));
                }
                // Accepting \\tsclient\ puts both files at the root of the tsclient folder.
                Assert.True(File.Exists(install.Client("a.txt")) && File.Exists(install.Client("b.txt")));

                // Removes the first run's a.txt, so its absence later can only mean that the
                // cancelled run sent nothing.
                File.Delete(install.Client("a.txt"));
                // Writes a new list, since the first run deleted its list.
                WriteList(install, "Custom|" + a);
                using (var p = install.Start(Exe))
                {
                    ProductInstall.PressKey(ProductInstall.WaitForWindow("^Browse For Folder$"), "Escape");
                    Assert.True(p.WaitForExit(30000));
                }
                Assert.False(File.Exists(install.Client("a.txt")));
                // Cancelling still deletes the list, so a later start finds nothing left to send.
                Assert.False(File.Exists(ListPath(install)));
            }
        }

        /// <summary>
        /// Three 16 MiB files are written; 16 &lt;&lt; 20 is 16,777,216 bytes. The buffer is
        /// refilled with random bytes on each pass, so each file differs and compression takes long
        /// enough for the progress window to be caught.
        /// </summary>
        [Fact]
        public void ProgressWindowShowsTheFolderBeingCompressedAndThePercentage()
        {
            using (var install = new ProductInstall())
            {
                // Random content, which the installation's 7-Zip takes a few seconds to compress.
                var random = new System.Random();
                var data = new byte[16 << 20];
                for (int i = 0; i < 3; i++)
                {
                    random.NextBytes(data);
                    File.WriteAllBytes(install.Server(Path.Combine("folderC", "f" + i + ".bin")), data);
                }
                // The same srv/folderC path that Server built for the files, given without a
                // trailing separator.
                WriteList(install, "Download|" + Path.Combine(install.Dir, "srv", "folderC"));

                using (var p = install.Start(Exe))
                {
                    // The pattern takes only 1 to 99 percent, one or two digits with no leading
                    // zero. A window seen only at 0% or only at 100% does not match.
                    Assert.NotNull(ProductInstall.WaitForWindow(@"^Compressing folder folderC \([1-9][0-9]?%\)$"));
                    Assert.True(p.WaitForExit(30000));
                }
                // ZipArchiveEntry.Length is the uncompressed size, so three entries must each hold
                // exactly 16,777,216 bytes.
                using (var zip = ZipFile.OpenRead(install.Client("WebFile/folderC.zip")))
                    Assert.Equal(3, zip.Entries.Count(e => e.Length == data.Length));
            }
        }

        /// <summary>
        /// The first instance waits in its dialog. Meanwhile a second instance started in the same
        /// session must exit with 0 in under 15 seconds and leave downloadlist.txt in place for the
        /// first.
        /// </summary>
        [Fact]
        public void ASecondInstanceInTheSameSessionQuitsAtOnce()
        {
            using (var install = new ProductInstall())
            {
                WriteList(install, "Custom|" + install.Server("a.txt", "one"));
                using (var first = install.Start(Exe))
                {
                    var dialog = ProductInstall.WaitForWindow("^Browse For Folder$");
                    Assert.NotNull(dialog);

                    var sw = Stopwatch.StartNew();
                    Assert.Equal(0, install.Run(Exe));
                    Assert.True(sw.ElapsedMilliseconds < 15000);
                    Assert.True(File.Exists(ListPath(install)));

                    // Escape cancels the first instance, so it ends before the using block
                    // disposes it.
                    ProductInstall.PressKey(dialog, "Escape");
                    Assert.True(first.WaitForExit(30000));
                }
            }
        }

        /// <summary>
        /// Mono keeps the current user's registry as folders holding values.xml files under
        /// ~/.mono/registry, so the three keys are made as plain files. The empty uninstalled
        /// marker sits in wsession/sendtoclient, one level above the session folder 0.
        /// </summary>
        [Fact]
        public void AfterUninstallTheUserIsToldAndHisContextMenuKeysAreRemoved()
        {
            using (var install = new ProductInstall())
            {
                var classes = Path.Combine(install.Home, ".mono", "registry", "CurrentUser", "software", "classes");
                foreach (var key in new[] { "*/shell/sendtoclient/command", "directory/shell/sendtoclient/command", "*/shell/open/command" })
                {
                    Directory.CreateDirectory(Path.Combine(classes, key));
                    // One string value with an empty name, which is the key's default value,
                    // holding "x".
                    File.WriteAllText(Path.Combine(classes, key, "values.xml"), "<values>\n<value name=\"\"\ntype=\"string\">x</value>\n</values>\n");
                }
                File.WriteAllText(Path.Combine(install.Dir, "wsession", "sendtoclient", "uninstalled"), "");
                var a = install.Server("a.txt", "one");
                WriteList(install, "Desktop|" + a);

                using (var p = install.Start(Exe))
                {
                    var message = ProductInstall.WaitForWindow("^Error$");
                    Assert.NotNull(message);
                    ProductInstall.PressKey(message, "Return");
                    Assert.True(p.WaitForExit(30000));
                }

                // Both sendtoclient verbs are removed together with their subkeys, while the open
                // verb under * stays.
                Assert.False(Directory.Exists(Path.Combine(classes, "*", "shell", "sendtoclient")));
                Assert.False(Directory.Exists(Path.Combine(classes, "directory", "shell", "sendtoclient")));
                Assert.True(Directory.Exists(Path.Combine(classes, "*", "shell", "open")));
                // Nothing from the list is sent after the message.
                Assert.False(File.Exists(install.Client("C/Users/user/Desktop/a.txt")));
            }
        }
    }
}
