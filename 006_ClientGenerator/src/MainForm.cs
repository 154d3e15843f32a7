using System;
using System.Drawing;
using System.Windows.Forms;
using ClientGenerator.Helpers;
using ClientGenerator.Properties;
using log4net;

namespace ClientGenerator
{
    /// <summary>
    /// The Connection Client Generator's window: the Printers &amp; drives, Security and Expert pages
    /// on one connection client, opened from and saved to a .connect file.
    /// </summary>
    public partial class MainForm : Form
    {
        private static readonly ILog log = LogManager.GetLogger("MainForm");

        static readonly Color Orange = Color.FromArgb(254, 129, 58);

        readonly ConnectionClient _client = new ConnectionClient();
        readonly ExpertControl expertControl;
        PrinterControl printerControl;
        SecurityControl securityControl;
        UserControl currentPage;

        public MainForm()
        {
            InitializeComponent();
            Text = Lang.Translate("V19", "ConnectionClientGenerator");

            expertControl = new ExpertControl(_client) { Dock = DockStyle.Fill, Visible = false };
            panelPages.Controls.Add(expertControl);
            LoadClient(_client, false);
            ShowPage(printerControl);
        }

        /// <summary>
        /// Shows the client on the pages. The Printers and Security pages read it when they are
        /// made, so they are made again; the Expert page is refreshed when asked (it is the page
        /// that calls after its own text is applied).
        /// </summary>
        internal void LoadClient(ConnectionClient client, bool updateExpertPage)
        {
            printerControl = ReplacePage(printerControl, new PrinterControl(client));
            securityControl = ReplacePage(securityControl, new SecurityControl(client));
            if (updateExpertPage)
                expertControl.UpdateParameters();
        }

        T ReplacePage<T>(T oldPage, T page) where T : UserControl
        {
            page.Dock = DockStyle.Fill;
            page.Visible = oldPage != null && oldPage == currentPage;
            panelPages.Controls.Add(page);
            if (oldPage != null)
            {
                if (oldPage == currentPage)
                    currentPage = page;
                panelPages.Controls.Remove(oldPage);
                oldPage.Dispose();
            }
            return page;
        }

        void ShowPage(UserControl page)
        {
            currentPage = page;
            foreach (Control control in panelPages.Controls)
                control.Visible = control == page;

            SetMenuButton(buttonPrinters, page == printerControl, Resources.print_o, Resources.print_g);
            SetMenuButton(buttonSecurity, page == securityControl, Resources.shield_o, Resources.shield_g);
            SetMenuButton(buttonExpert, page == expertControl, Resources.engineering_o, Resources.engineering_g);
        }

        static void SetMenuButton(Button button, bool selected, Image selectedImage, Image image)
        {
            button.Image = selected ? selectedImage : image;
            button.ForeColor = selected ? Orange : Color.White;
        }

        private void buttonPrinters_Click(object sender, EventArgs e)
        {
            ShowPage(printerControl);
        }

        private void buttonSecurity_Click(object sender, EventArgs e)
        {
            ShowPage(securityControl);
        }

        private void buttonExpert_Click(object sender, EventArgs e)
        {
            ShowPage(expertControl);
        }

        private void roundButtonOpen_Click(object sender, EventArgs e)
        {
            if (openFileDialog.ShowDialog(this) != DialogResult.OK)
                return;

            try
            {
                // Read the same way as the silent edit mode; a file that does not read keeps the
                // client as it was.
                if (SilentEditor.LoadConnectionClient(openFileDialog.FileName, _client))
                {
                    LoadClient(_client, true);
                    saveFileDialog.FileName = openFileDialog.FileName;
                    return;
                }
            }
            catch (Exception ex)
            {
                log.Error(ex);
            }
            MessageBox.Show(Lang.Translate("V15", "ErrorLoadingConfiguration"), Lang.Translate("V15", "Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        private void roundButtonSave_Click(object sender, EventArgs e)
        {
            if (saveFileDialog.ShowDialog(this) != DialogResult.OK)
                return;

            try
            {
                SilentEditor.SaveConnectionClient(saveFileDialog.FileName, _client);
            }
            catch (Exception ex)
            {
                log.Error(ex);
                MessageBox.Show(Lang.Translate("V15", "ErrorSavingConfiguration"), Lang.Translate("V15", "Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}
