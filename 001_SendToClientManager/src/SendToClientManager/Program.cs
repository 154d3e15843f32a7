/*
 * Entry point. It configures log4net from the application config file, then quits if another
 * instance is already running in the same Windows session. If the uninstalled marker file exists,
 * it shows a message and removes the context menu keys instead. Otherwise it runs the download
 * window on this session's list file.
 */
using log4net;
using System;
using System.IO;
using System.Windows.Forms;

namespace SendToClientManager
{
    class Program
    {
        internal static readonly ILog log = LogManager.GetLogger("SendToClientManager");

        [STAThread]
        static void Main()
        {
            // ConfigureAndWatch also reloads the logging settings whenever the config file
            // changes.
            log4net.Config.XmlConfigurator.ConfigureAndWatch(new FileInfo(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile));
            log.Info("Starting SendToClientManager.exe");
            // if the process is already running, abort starting a new one
            if (Utils.IsRunningInCurrentSession("SendToClientManager.exe"))
            {
                log.Debug("SendToClientManager.exe already started - quitting...");
                return;
            }
            if (File.Exists(SendToClientManager.uninstalledFilePath))
            {
                MessageBox.Show("The function isn't available anymore. This contextual menu will be removed.", "Error");
                SendToClientManager.RemoveHKCUKeys();
                return;
            }
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new DownloadingForm(SendToClientManager.downloadListFilePath));
        }
    }
}
