/*
 * Picks the folder to show and runs the Windows Forms message loop with a FolderForm for it. The
 * Desktop is the default. Command-line arguments can name another folder, with %MYDOCUMENTS% and
 * %DESKTOP% replaced by the user's real folders.
 */
using System;
using System.Linq;
using System.IO;
using System.Windows.Forms;

namespace folder
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            string folder = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);

            if (args.Length>1) // Assume arguments not quoted and could be a folder pathname with spaces
            {
                // Rejoined with single spaces, so an unquoted C:\My Files split into two arguments
                // becomes one path again; runs of several spaces collapse to one.
                String fullpath = String.Join(" ",args)
                .Replace("%MYDOCUMENTS%", Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments))
                .Replace("%DESKTOP%", Environment.GetFolderPath(Environment.SpecialFolder.Desktop));

                if (Directory.Exists(fullpath))
                {
                    folder = fullpath;
                }
                else
                {
                    // A multi-word path that doesn't exist ends the program without opening any
                    // window.
                    return;
                }
            }

            if (args.Length == 1)
            {
                var fullpath = args[0]
                    .Replace("%MYDOCUMENTS%", Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments))
                    .Replace("%DESKTOP%", Environment.GetFolderPath(Environment.SpecialFolder.Desktop));
                // Only the single-argument form also expands ordinary variables such as
                // %USERPROFILE%; a missing folder here silently keeps the Desktop.
                fullpath = Environment.ExpandEnvironmentVariables(fullpath);
                
                if (Directory.Exists(fullpath))
                {
                    folder = fullpath;
                }
            }

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new FolderForm(folder));
        }
    }
}
