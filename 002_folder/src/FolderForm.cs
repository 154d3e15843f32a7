using Api;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace folder
{
    /// <summary>
    /// A window on one folder: the Windows Explorer view of the folder inside a web browser
    /// control, a button back to that folder and the choice of the view mode, which is kept for
    /// the next start.
    /// </summary>
    public partial class FolderForm : Form
    {
        private readonly string folder;

        public FolderForm(string folder)
        {
            InitializeComponent();
            this.folder = folder;
            Text = folder + " - " + Lang.Translate("FolderProgram", "title");
            Icon = Icon.FromHandle(Properties.Resources.home_folder1.GetHicon());
            homeButton.Image = Properties.Resources.home;
            toolTip.SetToolTip(homeButton, Lang.Translate("FolderProgram", "home"));

            // Each mode is shown under its translated name; the selection is the mode saved last.
            viewComboBox.DisplayMember = "Value";
            viewComboBox.ValueMember = "Key";
            foreach (Utils.FolderView view in Enum.GetValues(typeof(Utils.FolderView)))
                viewComboBox.Items.Add(new System.Collections.Generic.KeyValuePair<Utils.FolderView, string>(view, Lang.Translate("FolderProgram", view.ToString())));
            viewComboBox.SelectedIndex = Array.IndexOf(Enum.GetValues(typeof(Utils.FolderView)), Utils.GetLastFolderView());
            viewComboBox.SelectedIndexChanged += viewComboBox_SelectedIndexChanged;

            browser.Navigate(folder);
        }

        /// <summary>
        /// The Explorer view exists once the folder is shown, so the saved mode is applied then.
        /// </summary>
        private void browser_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            Utils.ChangeFolderView(browser, Utils.GetLastFolderView());
        }

        private void viewComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            Utils.ChangeFolderView(browser, ((System.Collections.Generic.KeyValuePair<Utils.FolderView, string>)viewComboBox.SelectedItem).Key);
        }

        private void homeButton_Click(object sender, EventArgs e)
        {
            browser.Navigate(folder);
        }
    }
}
