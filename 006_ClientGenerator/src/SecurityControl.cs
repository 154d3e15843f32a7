/*
 * Binds the security settings of a shared ConnectionClient (PC-name lock, drive-serial lock, time
 * limit, gateway server, load-balancing port) to this control's widgets. The constructor copies
 * the client's string fields into the controls, then attaches the remaining handlers, so each
 * later check or text edit writes straight back into the same client object. Off states are stored
 * as strings: "off" for both locks and the gateway, "0" for the time limit and load balancing.
 * Without an Enterprise edition on a valid license, the load-balancing panel is disabled.
 */
using log4net;
using OneLicense;
using System;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.IO;

namespace ClientGenerator
{
    public partial class SecurityControl : UserControl
    {
        private static readonly ILog log = LogManager.GetLogger("SecurityControl");
        /// <summary>
        /// Not owned by this control: every handler below writes to it in place, so the caller sees
        /// edits at once.
        /// </summary>
        private readonly ConnectionClient _client;

        /// <summary>
        /// Only the volume serial is read; the name buffers are passed as null with size 0.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        static extern bool GetVolumeInformation(
            string lpRootPathName,
            StringBuilder lpVolumeNameBuffer,
            int nVolumeNameSize,
            out uint lpVolumeSerialNumber,
            out uint lpMaximumComponentLength,
            out uint lpFileSystemFlags,
            StringBuilder lpFileSystemNameBuffer,
            int nFileSystemNameSize);

        internal SecurityControl(ConnectionClient client)
        {
            // Must run first: the fields below are null until the designer code creates the
            // controls.
            InitializeComponent();
            _client = client;

            // Fields are filled before the lines below attach the CheckedChanged handlers, so setting
            // Checked here does not write back to the client. The TextChanged and the RDG and LB
            // handlers are attached in the designer and do fire during this call.
            InitializeParameters();

            checkBoxLockPC.CheckedChanged += checkBoxLockPC_CheckedChanged;
            checkBoxLockSNumber.CheckedChanged += checkBoxLockSNumber_CheckedChanged;
            checkBoxTimeLimit.CheckedChanged += checkBoxTimeLimit_CheckedChanged;

            LoadLicense();
            RefreshTextTranslations();
        }

        private void InitializeParameters()
        {
            // Checked is set before Text because the Text write fires
            // checkBoxLockPC_CheckedChanged. In the reverse order, a stored lock "PC1" would be
            // written back as "off" by that handler while the box is still unchecked.
            checkBoxLockPC.Checked = !_client.Lock.Equals("off");
            textBoxLockPC.Text = _client.Lock.Equals("off") ? Environment.MachineName : _client.Lock;

            checkBoxLockSNumber.Checked = !_client.Serial.Equals("off");
            // When unlocked, the box only shows this drive's serial as a suggestion; Serial stays
            // "off" until the box is checked.
            textBoxLockSNumber.Text = _client.Serial.Equals("off") ? GetCurrentDriveSerialNumber() : _client.Serial;

            int limit = 0;
            // "30" gives checked with text "30"; "0", "-5", "abc" or a value too large for int
            // give unchecked and empty text. Writing that empty text fires
            // checkBoxTimeLimit_CheckedChanged, which stores "0".
            var integrityLimit = int.TryParse(_client.TimeLimit, out limit) && limit > 0;
            checkBoxTimeLimit.Checked = integrityLimit;
            textBoxTimeLimit.Text = integrityLimit ? _client.TimeLimit : "";

            // CheckedChanged fires only on a change, so any value but "on" leaves UseAsRdg as
            // stored and the server box disabled.
            checkBoxRDG.Checked = _client.UseAsRdg.Equals("on");
            textBoxServerName.Text = _client.RDGServerName;
            checkBoxLB.Checked = _client.DoLoadBalancing.Equals("1");
            textBoxLB.Text = _client.PortLoadBalancing;
        }

        private void LoadLicense()
        {
            try
            {
                // An invalid license, or an exception while checking, leaves the panel enabled.
                if (UnifiedLicense.Current.GetLicenseIsCurrentlyValid() &&
                    !UnifiedLicense.Current.HasEdition("Enterprise"))
                {
                    roundPanelLB.Enabled = false;
                }
            }
            catch (Exception e)
            {
                log.Debug("An error occurred while checking licence: " + e.Message);
            }
        }

        private void RefreshTextTranslations()
        {
            labelSecurity.Text = Lang.Translate("V19", "SecurityOptions");
            checkBoxLockPC.Text = Lang.Translate("V19", "LockOnPcName");
            labelLockPC.Text = Lang.Translate("V19", "UserOnlySuccessfullyConnect");
            checkBoxLockSNumber.Text = Lang.Translate("V19", "LockOnSerialNumber");
            labelLockSNumber.Text = Lang.Translate("V19", "UserInitiateConnectionAny");
            checkBoxTimeLimit.Text = Lang.Translate("V19", "TimeLimit");
            labelDays.Text = Lang.Translate("V19", "Days");
            labelTimeLimit.Text = Lang.Translate("V19", "DisableGeneratedClientAfter");
            checkBoxRDG.Text = Lang.Translate("V19", "TargetedServerRemoteDesktop");
            labelRDG.Text = Lang.Translate("V19", "MakeSureSpecifiedServers");
            labelServerName.Text = Lang.Translate("V19", "ServerName");
            labelLoadBalancing.Text = Lang.Translate("V19", "LoadBalancing");
            checkBoxLB.Text = Lang.Translate("V19", "UseLoadbalancing");
            labelLB.Text = Lang.Translate("V19", "EnableUsingGatewayLoadbalancing");
            labelPort.Text = Lang.Translate("V19", "GatewayWebPortNumber");
        }

        private void checkBoxLockPC_CheckedChanged(object sender, EventArgs e)
        {
            _client.Lock = checkBoxLockPC.Checked ? textBoxLockPC.Text : "off";
            textBoxLockPC.Enabled = checkBoxLockPC.Checked;
        }

        private void checkBoxLockSNumber_CheckedChanged(object sender, EventArgs e)
        {
            _client.Serial = checkBoxLockSNumber.Checked ? textBoxLockSNumber.Text : "off";
            textBoxLockSNumber.Enabled = checkBoxLockSNumber.Checked;
        }

        private void checkBoxTimeLimit_CheckedChanged(object sender, EventArgs e)
        {
            int limit = 0;
            // Checked with empty or unparsable text still stores "0", the same as unchecked; "0"
            // typed in also stays "0".
            var integrityLimit = checkBoxTimeLimit.Checked && int.TryParse(textBoxTimeLimit.Text, out limit);
            _client.TimeLimit = integrityLimit ? textBoxTimeLimit.Text : "0";
            textBoxTimeLimit.Enabled = checkBoxTimeLimit.Checked;
        }

        private void textBoxTimeLimit_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Only allow digit character and other control keys such as backspace
            e.Handled = !(char.IsDigit(e.KeyChar) || char.IsControl(e.KeyChar));
        }

        private void checkBoxRDG_CheckedChanged(object sender, EventArgs e)
        {
            _client.UseAsRdg = checkBoxRDG.Checked ? "on" : "off";
            textBoxServerName.Enabled = checkBoxRDG.Checked;
        }

        private void checkBoxLB_CheckedChanged(object sender, EventArgs e)
        {
            _client.DoLoadBalancing = checkBoxLB.Checked ? "1" : "0";
            textBoxLB.Enabled = checkBoxLB.Checked;
        }

        private void textBoxLB_TextChanged(object sender, EventArgs e)
        {
            _client.PortLoadBalancing = textBoxLB.Text;
        }

        private void textBoxServerName_TextChanged(object sender, EventArgs e)
        {
            _client.RDGServerName = textBoxServerName.Text;
        }

        /// <summary>
        /// Reads the volume holding the running assembly, e.g. root "E:\", and formats its serial
        /// as a decimal uint; returns an empty string when the call fails.
        /// </summary>
        private static string GetCurrentDriveSerialNumber()
        {
            uint serialNumber;
            var succeeded =
                GetVolumeInformation(Path.GetPathRoot(Assembly.GetExecutingAssembly().Location), null, 0, out serialNumber,
                    out _, out _, null, 0);

            return !succeeded ? string.Empty : serialNumber.ToString();
        }
    }
}
