using System.IO;
using System.Text;
using System.Threading;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// folder.exe run from Main. Mono's web browser control shows no Windows Explorer view, so the
    /// folder pane stays blank; the Explorer view is played by stubs/native/user32.c, which notes
    /// the view modes sent to it.
    /// </summary>
    public class FolderTests
    {
        const string Exe = "folder.exe";

        /// <summary>Starts the program and gives the title of its window, then ends it.</summary>
        static string WindowTitle(ProductInstall install, string arguments, string culture = null)
        {
            using (var p = install.Start(Exe, arguments, culture))
            {
                var window = ProductInstall.WaitForWindow(" - ");
                Assert.NotNull(window);
                var title = ProductInstall.Exec("xdotool", "getwindowname " + window).TrimEnd('\n');
                ProductInstall.Terminate(p);
                return title;
            }
        }

        [Fact]
        public void TheWindowOpensOnTheFolderGiven()
        {
            using (var install = new ProductInstall())
            {
                var desktop = Path.Combine(install.Home, "Desktop");
                var docs = install.Server("my docs/");
                Directory.CreateDirectory(desktop);
                Directory.CreateDirectory(Path.Combine(install.Home, "work"));

                Assert.Equal(desktop + " - Folder", WindowTitle(install, ""));
                Assert.Equal(desktop + " - Folder", WindowTitle(install, "%DESKTOP%"));
                Assert.Equal(install.Home + " - Folder", WindowTitle(install, "%MYDOCUMENTS%"));
                Assert.Equal(Path.Combine(install.Home, "work") + " - Folder", WindowTitle(install, "%HOME%/work"));
                Assert.Equal(desktop + " - Folder", WindowTitle(install, ProductInstall.Quote(install.Server("missing"))));
                // Several arguments are one path with spaces.
                Assert.Equal(docs.TrimEnd('/') + " - Folder", WindowTitle(install, Path.Combine(install.Dir, "srv", "my") + "   docs"));
                Assert.Equal(0, install.Run(Exe, Path.Combine(install.Dir, "srv", "no") + " such", 20000));
            }
        }

        [Fact]
        public void TheViewModeChosenIsFoundAgainAtTheNextStart()
        {
            using (var install = new ProductInstall())
            {
                var saved = Path.Combine(install.Home, ".mono", "registry", "CurrentUser", "digital river", "folderprogram", "values.xml");
                foreach (var mode in new[] { "List", "Detail" })
                    using (var p = install.Start(Exe))
                    {
                        // The view modes follow each other in a list: one step down from the mode
                        // shown at start.
                        ProductInstall.PressKey(ProductInstall.WaitForWindow(" - Folder$"), "Down", untilClosed: false);
                        // Mono writes its registry files a few seconds after a change.
                        for (int i = 0; i < 50 && !(File.Exists(saved) && File.ReadAllText(saved).Contains(">" + mode + "<")); i++)
                            Thread.Sleep(200);
                        ProductInstall.Terminate(p);
                    }

                // Icons at the first start, then List; List at the second, then Details.
                Assert.Equal(new[] { "28715", "28716" }, File.ReadAllLines(install.ShellViewLog));
                Assert.Contains(">Detail<", File.ReadAllText(saved));
            }
        }

        [Fact]
        public void TheLanguageIsTheOneAppControlIniOrTheSystemChooses()
        {
            using (var install = new ProductInstall())
            {
                File.WriteAllText(Path.Combine(install.FilesPath, "langfr.ini"), "[FolderProgram]\r\ntitle=Dossier été\r\n", new UTF8Encoding(false));
                File.WriteAllText(Path.Combine(install.FilesPath, "langkr.ini"), "[FolderProgram]\r\ntitle=Hangul\r\n", Encoding.Unicode);
                File.WriteAllText(Path.Combine(install.FilesPath, "langpt.ini"), "[FolderProgram]\r\ntitle=Pasta\r\n", new UTF8Encoding(false));
                var appControl = Path.Combine(install.FilesPath, "AppControl.ini");

                File.WriteAllText(appControl, "[localisation]\r\nlang=langfr.ini\r\n");
                Assert.EndsWith(" - Dossier été", WindowTitle(install, ""));

                File.WriteAllText(appControl, "[localisation]\r\nlang=\r\n");
                Assert.EndsWith(" - Hangul", WindowTitle(install, "", "ko_KR.UTF-8"));
                Assert.EndsWith(" - Pasta", WindowTitle(install, "", "pt_BR.UTF-8"));
                Assert.EndsWith(" - Folder", WindowTitle(install, "", "uk_UA.UTF-8"));

                // Without AppControl.ini the program says so, then starts in English.
                File.Delete(appControl);
                using (var p = install.Start(Exe))
                {
                    ProductInstall.PressKey(ProductInstall.WaitForWindow("^Error loading configuration$"), "Escape");
                    Assert.NotNull(ProductInstall.WaitForWindow(" - Folder$"));
                    ProductInstall.Terminate(p);
                }
            }
        }
    }
}
