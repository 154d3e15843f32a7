/*
 * Exercises the INI layer over AppControl.ini: each test writes the file's raw text in the shared
 * machine installation, drives AppControlIni, ApplicationIni, PublishedItemRepository or
 * IconExtractor, and checks both the parsed values and the text written back. The assertions fix
 * the rules a change must keep: users and groups deduplicated without regard to case, one quote
 * layer stripped on read and restored on write, duplicate or gapped App sections renumbered, and
 * removals made in memory surviving a merge with changes made on disk in the meantime. Dispose
 * deletes the file and its siblings so that no test sees another's state.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Api;
using Api.Applications.Repository;
using Xunit;

namespace Security.Tests
{
    /// <summary>AppControl.ini and published applications through Api's classes, on a file each test writes.</summary>
    public class AppControlIniTests : IDisposable
    {
        /// <summary>
        /// One installation serves every test in the class, so each test must start by writing its
        /// own file.
        /// </summary>
        static readonly ProductInstall install = ProductInstall.Machine;
        static string IniPath => Path.Combine(install.FilesPath, "AppControl.ini");

        static void WriteIni(string text, Encoding encoding) => File.WriteAllText(IniPath, text, encoding);

        static string ReadIni() => File.ReadAllText(IniPath);

        /// <summary>
        /// Returns the section headers in file order, read from the raw text rather than through
        /// the parser, so the written layout itself is what gets checked.
        /// </summary>
        static IEnumerable<string> SectionNames() => Regex.Matches(ReadIni(), @"^\[(.*)\]", RegexOptions.Multiline).Cast<Match>().Select(m => m.Groups[1].Value);

        /// <summary>
        /// xUnit disposes the class after each test. The wildcard also removes files named after
        /// the ini, such as the .v11.backup file that the renumbering test expects.
        /// </summary>
        public void Dispose()
        {
            foreach (var file in Directory.GetFiles(install.FilesPath, "AppControl.ini*"))
                File.Delete(file);
        }

        /// <summary>
        /// Shared fixture: users repeats bob with another case and holds an empty entry between
        /// ';;', groups repeats Staff in lower case, and cmdline is stored with its quotes doubled.
        /// </summary>
        const string Apps =
            "[Security]\r\nnoweb4admin=yes\r\n" +
            "[App6]\r\nappname=Notepad\r\npath=C:\\notepad.exe\r\ncmdline=\"\"C:\\a b.txt\"\"\r\nusers=dom\\bob;DOM\\Bob;;dom\\alice\r\ngroups=Staff;staff\r\nservers=srv1\r\n";

        [Theory]
        [InlineData("utf-16")]
        [InlineData("utf-8")]
        public void AppControlIniIsReadWithUsersDeduplicatedAndOneQuoteLayerRemoved(string encoding)
        {
            // App7 has five quotes at each end, and the value read below has four, so exactly one
            // quote is dropped from each end and the inner ones are left alone.
            WriteIni(Apps + "[App7]\r\nappname=Batch\r\ncmdline=\"\"\"\"\"batch\"\"\" + \"\"\"file.bat\"\"\"\"\"\r\n", Encoding.GetEncoding(encoding));

            var ini = new AppControlIni(false);

            Assert.Equal("yes", ini.Data["Security"]["noweb4admin"]);
            Assert.Equal("\"C:\\a b.txt\"", ini.Data["App6"]["cmdline"]);
            Assert.Equal("\"\"\"\"batch\"\"\" + \"\"\"file.bat\"\"\"\"", ini.Data["App7"]["cmdline"]);
            // The domain part is upper-cased, dom\bob and DOM\Bob are merged into one entry, the
            // empty entry is dropped, and the order is kept.
            Assert.Equal("DOM\\bob;DOM\\alice", ini.Data["App6"]["users"]);
            // The first spelling of the duplicated group wins.
            Assert.Equal("Staff", ini.Data["App6"]["groups"]);
        }

        [Fact]
        public void ABadlyNumberedFileIsRenumberedBackedUpAndRead()
        {
            // Two sections share the name App1, and a non-App section follows them.
            WriteIni("[Security]\r\nnoweb4admin=yes\r\n[App1]\r\nappname=A\r\n[App1]\r\nappname=B\r\n[AppControl_Data]\r\nx=1\r\n", Encoding.Unicode);

            var ini = new AppControlIni(false);

            // The second App1 becomes App2 in memory, while the backup keeps the text as it was
            // before renumbering.
            Assert.Equal("B", ini.Data["App2"]["appname"]);
            Assert.Equal("1", ini.Data["AppControl_Data"]["x"]);
            Assert.Contains("[App1]\r\nappname=B", File.ReadAllText(IniPath + ".v11.backup"));
        }

        [Fact]
        public void ModifyWritesTheChangeAndKeepsEveryOtherValueAsItWas()
        {
            WriteIni(Apps, Encoding.Unicode);

            // Modify loads the file, applies the change, writes it and returns the loaded object,
            // whose cmdline has been unescaped once.
            var changed = AppControlIni.Modify(data => data["Security"]["enablephonetordp"] = "no");
            Assert.Contains("enablephonetordp=no", ReadIni());
            Assert.Equal("\"C:\\a b.txt\"", changed.Data["App6"]["cmdline"]);

            var before = ReadIni();
            // A change that does nothing must leave the text byte for byte as before, doubled
            // quotes included.
            AppControlIni.Modify(data => { });
            Assert.Equal(before, ReadIni());
            Assert.Contains("cmdline=\"\"C:\\a b.txt\"\"", before);

            var other = Path.Combine(install.Dir, "other.ini");
            File.WriteAllText(other, "[Global]\r\nRunToolOnLogon=No\r\n", Encoding.Unicode);
            // ModifyFile does the same on any ini path it is given.
            AppControlIni.ModifyFile(other, data => data["Global"]["RunToolOnLogon"] = "Yes");
            Assert.Contains("RunToolOnLogon=Yes", File.ReadAllText(other));
        }

        [Fact]
        public void WriteKeepsWhatWasRemovedInMemoryRemovedAndEachCommandLineEscapedOnce()
        {
            WriteIni(Apps + "[App7]\r\nappname=Calc\r\n", Encoding.Unicode);
            var ini = new AppControlIni(false);
            // These edits are made in memory on an instance loaded before another writer changes
            // the file below.
            ini.Data.Sections.RemoveSection("App7");
            ini.Data["Security"].RemoveKey("noweb4admin");
            ini.Data["Security"]["enablephonetordp"] = "no";
            AppControlIni.Modify(data => data["Security"]["other"] = "kept");

            // The first write fails and is given up; the second one writes the same instance.
            Directory.CreateDirectory(IniPath + ".tmp");
            // A directory at the temporary path makes this write fail, and the instance must still
            // be writable afterwards.
            ini.Write();
            Directory.Delete(IniPath + ".tmp");
            ini.Write();

            // In the merged result App7 and noweb4admin stay removed, the key added on disk comes
            // before the one added in memory, and cmdline is doubled once rather than once per
            // write attempt.
            Assert.Equal(new[] { "Security", "App6" }, SectionNames());
            Assert.Equal(new[] { "other=kept", "enablephonetordp=no" }, new AppControlIni(false).Data["Security"].Select(k => k.KeyName + "=" + k.Value));
            Assert.Contains("cmdline=\"\"C:\\a b.txt\"\"", ReadIni());
        }

        [Fact]
        public void CleanRenumbersTheAppSections()
        {
            WriteIni("[Security]\r\nnoweb4admin=yes\r\n[App1]\r\nappname=A\r\n[App3]\r\nappname=B\r\n[App9]\r\nappname=C\r\n", Encoding.Unicode);

            var ini = AppControlIni.Clean();

            // App1, App3 and App9 become consecutive in their existing order, so C moves from App9
            // to App3.
            Assert.Equal(new[] { "Security", "App1", "App2", "App3" }, SectionNames());
            Assert.Equal("C", ini.Data["App3"]["appname"]);
        }

        [Fact]
        public void ReorderMovesSectionsBeforeOrAfterSectionN()
        {
            var text = "[Security]\r\nnoweb4admin=yes\r\n" + string.Concat(Enumerable.Range(1, 9).Select(i => $"[App{i}]\r\nappname=A{i}\r\n"));
            WriteIni(text, Encoding.Unicode);

            // -1 places the moved section just before App7, so App8 ends up right after App6.
            AppControlIni.Reorder(new List<string> { "App8" }, 7, -1);
            Assert.Equal(new[] { "Security", "App1", "App2", "App3", "App4", "App5", "App6", "App8", "App7", "App9" }, SectionNames());

            WriteIni(text, Encoding.Unicode);
            // 1 places the moved section just after App8, closing the gap left at App6.
            AppControlIni.Reorder(new List<string> { "App6" }, 8, 1);
            Assert.Equal(new[] { "Security", "App1", "App2", "App3", "App4", "App5", "App7", "App8", "App6", "App9" }, SectionNames());
        }

        [Fact]
        public void PublishedApplicationsAreListedRemovedAddedAndReplaced()
        {
            WriteIni(Apps + "[App2]\r\nappname=Calc\r\npath=C:\\calc.exe\r\n", Encoding.Unicode);

            var apps = ApplicationIni.GetApps();
            // Two apps are listed with Calc first, and the returned objects carry servers and the
            // unescaped cmdline.
            Assert.Equal(new[] { "Calc", "Notepad" }, apps.Select(a => a.appname));
            Assert.Equal("srv1", apps[1].servers);
            Assert.Equal("\"C:\\a b.txt\"", apps[1].cmdline);

            // Only App sections are removed; Security remains.
            ApplicationIni.RemoveApps();
            Assert.Equal(new[] { "Security" }, SectionNames());

            // Added apps are numbered from App1, whatever sections they came from.
            ApplicationIni.AddApps(apps);
            Assert.Equal(new[] { "Security", "App1", "App2" }, SectionNames());
            Assert.Equal("srv1", ApplicationIni.GetApps()[1].servers);

            ApplicationIni.ReplaceApps(new List<ApplicationIni> { new ApplicationIni { appname = "Paint", path = "C:\\paint.exe", servers = "srv2" } });
            var replaced = Assert.Single(ApplicationIni.GetApps());
            Assert.Equal("Paint", replaced.appname);
            Assert.Equal("srv2", replaced.servers);
            // Replacing the apps leaves the other sections untouched.
            Assert.Equal("yes", new AppControlIni(false).Data["Security"]["noweb4admin"]);

            // A new application keeps its servers.
            var repository = PublishedItemRepository.Instance;
            // Reload makes the repository see the file written above. The added Word app is
            // expected second, with its Servers set written joined by ';'.
            repository.Reload();
            repository.Add(new PublishedApplication { Name = "Word", Path = "C:\\word.exe", Servers = new HashSet<string> { "srv3", "srv4" } });
            Assert.Equal("srv3;srv4", ApplicationIni.GetApps()[1].servers);
        }

        [Fact]
        public void AnIconIsSavedAsAnIcoFileHoldingItsImage()
        {
            // Mono's Icon class reads no PNG frames, so the file is checked against the ICO
            // layout and its PNG frame decoded.
            var path = Path.Combine(install.Dir, "saved.ico");
            // The fixed seed gives the same picture on every run.
            var random = new Random(1);
            using (var bitmap = new Bitmap(256, 256))
            {
                for (int x = 0; x < 256; x++)
                    for (int y = 0; y < 256; y++)
                        bitmap.SetPixel(x, y, Color.FromArgb(255, random.Next(256), random.Next(256), random.Next(256)));
                Assert.True(IconExtractor.SaveAsIco(bitmap, path));

                var bytes = File.ReadAllBytes(path);
                // ICO header: reserved 0, type 1 (icon), and a count of one image.
                Assert.Equal(new byte[] { 0, 0, 1, 0, 1, 0 }, bytes.Take(6));
                // The single 16-byte directory entry starts at offset 6. Its image size, at offset
                // 14, must cover every byte after the 22 bytes of header and entry.
                Assert.Equal(bytes.Length - 22, BitConverter.ToInt32(bytes, 14));
                // The image offset, at offset 18, is 6 + 16 = 22, so the data starts right after
                // the directory entry.
                Assert.Equal(22, BitConverter.ToInt32(bytes, 18));
                // Decoding the frame from byte 22 and comparing one pixel shows that the image
                // itself was stored.
                using (var frame = new Bitmap(new MemoryStream(bytes, 22, bytes.Length - 22)))
                    Assert.Equal(bitmap.GetPixel(7, 9).ToArgb(), frame.GetPixel(7, 9).ToArgb());
            }
        }
    }
}
