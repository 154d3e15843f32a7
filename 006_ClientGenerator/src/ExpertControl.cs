/*
 * Shows a connection client's settings as editable parameter text and writes edits back to it.
 * Whenever the control becomes visible, the text box is refilled from
 * _client.BuildFileContent(true). Apply or Ctrl+S passes the text to _client.ParseFileContent and,
 * if that succeeds, reloads the client in the parent MainForm. The Raw/Format toggle uses
 * FormatText to switch between one line and one parameter per line, and recolors both buttons.
 * Paint and resize events rewrap the help labels to the panel width.
 */
using System;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using ClientGenerator.Properties;
using Common;
using OneLicense;

namespace ClientGenerator
{
    public partial class ExpertControl : UserControl
    {
        readonly ConnectionClient _client;

        /// <summary>
        /// InitializeComponent must run before the label and button texts are set. Checking Raw
        /// here fires its CheckedChanged handler, which sets the starting colors.
        /// </summary>
        internal ExpertControl(ConnectionClient client)
        {
            _client = client;

            InitializeComponent();
            label3.Text = Lang.Translate("V19", "WeRecommendUsingAdmintool") + " -apppath app_path|start_directory_path|command_line_option";

            radioButtonRaw.Text = Lang.Translate("V19", "Raw");
            radioButtonFormat.Text = Lang.Translate("V19", "Format");
            radioButtonRaw.Checked = true;
        }

        private void ExpertControl_VisibleChanged(object sender, EventArgs e)
        {
            if (Visible)
                UpdateParameters();
        }

        /// <summary>
        /// Runs on every show, so any edits that were not applied are overwritten.
        /// </summary>
        internal void UpdateParameters()
        {
            textBoxParameters.Text = _client.BuildFileContent(true);
        }

        /// <summary>
        /// Turning AutoSize off and capping only the width (a height of 0 means no limit) makes the
        /// label wrap. Its height then comes from the preferred size at that width.
        /// </summary>
        private void AdjustLabel(Label lbl, int maxWidth)
        {
            lbl.AutoSize = false;
            lbl.MaximumSize = new Size(maxWidth, 0);
            Size size = lbl.GetPreferredSize(new Size(maxWidth, 0));
            lbl.Size = new Size(maxWidth, size.Height);
        }

        /// <summary>
        /// In Format mode, the line breaks before each "-" are turned back into " -" before
        /// parsing. The error box appears if parsing fails or the parent form is not a MainForm.
        /// </summary>
        private void roundButtonApply_Click(object sender, EventArgs e)
        {
            string parameters = textBoxParameters.Text;

            if (radioButtonFormat.Checked)
            {
                parameters = FormatText(parameters, false);
            }

            if (_client.ParseFileContent(parameters))
            {
                if (ParentForm is MainForm mf)
                {
                    mf.LoadClient(_client, false);
                    MessageBox.Show(Lang.Translate("dragdrop", "m7"), Lang.Translate("V19", "ConnectionClientGenerator"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }
            }

            MessageBox.Show(Lang.Translate("V15", "ErrorSavingConfiguration"), Lang.Translate("V15", "Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        /// <summary>
        /// Unlike Apply, this parses the text unchanged and shows no message either way.
        /// </summary>
        private void textBoxParameters_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Control && e.KeyCode == Keys.S)
            {
                e.SuppressKeyPress = true; // Prevents the ding sound
                e.Handled = true;
                if (_client.ParseFileContent(textBoxParameters.Text))
                {
                    if (ParentForm is MainForm mf)
                        mf.LoadClient(_client, false);
                }
            }
        }

        /// <summary>
        /// The foreach casts every child to Label, so only labels may be placed in this panel.
        /// Example: a panel width of 299 gives labels 264 wide.
        /// </summary>
        private void flowLayoutPanelOptions_Paint(object sender, PaintEventArgs e)
        {
            foreach (Label lbl in flowLayoutPanelOptions.Controls)
                AdjustLabel(lbl, flowLayoutPanelOptions.Width - 35);
        }

        private void ExpertControl_SizeChanged(object sender, EventArgs e)
        {
            // Refresh forces a Paint, which re-fits the labels to the new width.
            flowLayoutPanelOptions.Refresh();
        }

        private void buttonRaw_Click(object sender, EventArgs e)
        {

        }

        private void radioButtonRaw_CheckedChanged(object sender, EventArgs e)
        {
            // Checked gives a white background with dark text; unchecked gives the reverse. The
            // parent panel takes the same background.
            radioButtonRaw.BackColor = radioButtonRaw.Checked ? Color.White : Utils.DarkBlue;

            if (radioButtonRaw.Parent is RoundPanel rp)
            {
                radioButtonRaw.ForeColor = radioButtonRaw.BackColor.Equals(Utils.DarkBlue) ? Color.White : Utils.DarkBlue;
                rp.BackColor = radioButtonRaw.BackColor;
            }

            if (radioButtonRaw.Checked)
            {
                // Unchecking the other button runs its handler, which recolors it.
                radioButtonFormat.Checked = false;
                textBoxParameters.Text = FormatText(textBoxParameters.Text, false);
            }
        }

        private void radioButtonFormat_CheckedChanged(object sender, EventArgs e)
        {
            radioButtonFormat.BackColor = radioButtonFormat.Checked ? Color.White : Utils.DarkBlue;

            if (radioButtonFormat.Parent is RoundPanel rp)
            {
                radioButtonFormat.ForeColor = radioButtonFormat.BackColor.Equals(Utils.DarkBlue) ? Color.White : Utils.DarkBlue;
                rp.BackColor = radioButtonFormat.BackColor;
            }

            if (radioButtonFormat.Checked)
            {
                radioButtonRaw.Checked = false;
                textBoxParameters.Text = FormatText(textBoxParameters.Text, true);
            }
        }

        /// <summary>
        /// Only " -" with a space in front counts as a separator, so a leading "-" is left as it
        /// is. Example: "-user a -psw b" with format true becomes "-user a\r\n-psw b"; with format
        /// false, "\r\n-" or "\n-" becomes " -" again.
        /// </summary>
        public static string FormatText(string input, bool format)
        {
            // Check if there are parameters
            var tokens = input.Split(new[] { " -" }, StringSplitOptions.None);
            if (tokens.Length == 0)
            {
                return input;
            }

            // Return formatted text (unformatted otherwise)
            return format
                ? input.Replace(" -", "\r\n-")
                : Regex.Replace(input, @"\r?\n-", " -");
        }
    }
}
