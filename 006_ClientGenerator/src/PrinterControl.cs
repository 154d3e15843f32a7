/*
 * Binds a settings form for drive and printer redirection to a ConnectionClient whose string
 * properties hold the choices as "on"/"off", a scaling keyword or a drive list. The constructor
 * loads those strings into the controls. From then on, each control's change handler writes its
 * value straight back to the client. RefreshPrinterState runs after each change that touches disks
 * or printers and decides whether the Universal Printer options or a notice panel are shown.
 */
using log4net;
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace ClientGenerator
{
    public partial class PrinterControl : UserControl
    {
        private static readonly ILog log = LogManager.GetLogger("PrinterControl");

        readonly ConnectionClient _client;

        #region Constructor

        /// <summary>
        /// Order matters here. InitializeComponent wires the handlers. _client must be set before
        /// InitializeParameters, because setting Checked there fires those handlers and they write
        /// to _client. RefreshPrinterState then reads the controls that InitializeParameters has
        /// set.
        /// </summary>
        internal PrinterControl(ConnectionClient client)
        {
            InitializeComponent();
            _client = client;
            InitializeParameters();
            RefreshPrinterState();
            RefreshTextTranslations();
        }

        #endregion
        #region events

       
        /// <summary>
        /// Copies the client's stored strings into the controls; the handlers fired by these
        /// assignments write to _client as well.
        /// </summary>
        void InitializeParameters()
        {
            // Matching is exact and case-sensitive, so any value but "on" (for example "On")
            // leaves the button unchecked; likewise, if PageScaling matches none of the three
            // keywords, no scaling button is checked.
            radioButtonPreview.Checked = _client.Preview.Equals("on");
            radioButtonDefault.Checked = _client.PrtDefault.Equals("on");
            radioButtonLocal.Checked = _client.PrtDefaultSystem.Equals("on");
            radioButtonOriginal.Checked = _client.PageScaling.Equals("noscale");
            radioButtonFit.Checked = _client.PageScaling.Equals("fit");
            radioButtonShrink.Checked = _client.PageScaling.Equals("shrink");

            // Adds the 26 items "A:" through "Z:"; their texts are what the stored selection is
            // matched against below.
            checkBoxComboBoxDisks.Items.AddRange("ABCDEFGHIJKLMNOPQRSTUVWXYZ".Select(c => $"{c}:").ToArray());
            checkBoxDisks.Checked = _client.Disk.Equals("on");
            // Checked raises no event when it stays false, so the drive choice follows it here.
            checkBoxComboBoxDisks.Enabled = checkBoxAllDisks.Enabled = checkBoxDisks.Checked;

            // An "all" selection (also a client that names none) means every drive, so "All" is
            // ticked and its handler checks each item and writes "all" back to SelectDisk.
            if (_client.SelectDisk.Equals("all"))
            {
                checkBoxAllDisks.Checked = true;
            }
            else
            {
                // Each item checked writes the drives checked so far to SelectDisk, so the stored
                // selection is read once before.
                string selectDisk = _client.SelectDisk;
                foreach (var checkBoxComboBoxItem in checkBoxComboBoxDisks.CheckBoxItems)
                {
                    // Contains is a substring test, so a stored value holding "D:" anywhere ticks
                    // the D: item.
                    checkBoxComboBoxItem.Checked = selectDisk.Contains(checkBoxComboBoxItem.Text);
                }
            }

            checkBoxPrinters.Checked = _client.Prt.Equals("on");
        }

        private void RefreshTextTranslations()
        {
            labelLDinfo.Text = Lang.Translate("V19", "UseInRemoteSession");
            checkBoxDisks.Text = Lang.Translate("V19", "Disks");
            checkBoxAllDisks.Text = Lang.Translate("V19", "All");
            linkLabelClear.Text = Lang.Translate("V19", "Clear");
            checkBoxPrinters.Text = Lang.Translate("V19", "Printers");
            labelPrinters.Text = Lang.Translate("V19", "NeitherUniversalPrinterNor");
            labelPrinter.Text = Lang.Translate("V19", "UniversalPrinter");
            labelAction.Text = Lang.Translate("V19", "Action");

            radioButtonPreview.Text = Lang.Translate("V19", "Preview");
            labelPreview.Text = Lang.Translate("V19", "DocumentRenderedPdfLocal");
            radioButtonDefault.Text = Lang.Translate("V19", "PrintOnDefaultPrinter");
            labelDefault.Text = Lang.Translate("V19", "DocumentAutomaticallyPushedUsers");
            radioButtonLocal.Text = Lang.Translate("V19", "SelectLocalPrinter");
            labelLocal.Text = Lang.Translate("V19", "UserPrinter");

            labelScalling.Text = Lang.Translate("V19", "Scalling");
            radioButtonOriginal.Text = Lang.Translate("V19", "UseOriginalPageSizes");
            radioButtonFit.Text = Lang.Translate("V19", "FitPagesPrintableArea");
            radioButtonShrink.Text = Lang.Translate("V19", "ShrinkPagesPrintableArea");
        }

        /// <summary>
        /// Chooses one of three layouts. With no Universal Printer it shows the "not installed"
        /// notice. With one installed but disk mapping off or C: unticked, it shows the "enable C:
        /// drive" notice. Otherwise the action and scaling panels replace the notice. It queries
        /// installation status on every call.
        /// </summary>
        private void RefreshPrinterState()
        {
            bool isUniversalPrinterInstalled = UniversalPrinter.IsInstalled();
            bool isVirtualPrinterInstalled = VirtualPrinter.IsInstalled(out _, out _);

            if (!isUniversalPrinterInstalled)
            {
                tableLayoutPanelAction.Visible = false;
                tableLayoutPanelScaling.Visible = false;
                roundPanelNoUP.Visible = true;
                labelNoUP.Text = Lang.Translate("V19",  "UniversalPrinterNotInstalled");
                // The hint appears only when there is also no virtual printer and the printers box
                // is unticked; with no virtual printer but the box ticked, it stays hidden.
                labelPrinters.Visible = !isVirtualPrinterInstalled && !checkBoxPrinters.Checked;
            }
            else
            {
                // With the Universal Printer present, the hint is hidden whichever branch follows.
                labelPrinters.Visible = false;
                // CheckBoxItems[2] is "C:", as the items are added in alphabetical order from A;
                // reordering the list moves which drive gates the printer panels.
                if (!checkBoxDisks.Checked || !checkBoxComboBoxDisks.CheckBoxItems[2].Checked)
                {
                    tableLayoutPanelAction.Visible = false;
                    tableLayoutPanelScaling.Visible = false;
                    roundPanelNoUP.Visible = true;
                    labelNoUP.Text = Lang.Translate("V19", "EnableCDriveForUP");
                }
                else
                {
                    tableLayoutPanelAction.Visible = true;
                    tableLayoutPanelScaling.Visible = true;
                    roundPanelNoUP.Visible = false;
                }
            }
        }

        /// <summary>
        /// The three action buttons share one panel, so checking one unchecks the others; each
        /// handler writes "on" or "off" for its own property, leaving exactly one of the three "on"
        /// after a click.
        /// </summary>
        private void radioButtonPreview_CheckedChanged(object sender, EventArgs e)
        {
            _client.Preview = radioButtonPreview.Checked ? "on" : "off";
        }

        private void radioButtonDefault_CheckedChanged(object sender, EventArgs e)
        {
            _client.PrtDefault = radioButtonDefault.Checked ? "on" : "off";
        }

        private void radioButtonLocal_CheckedChanged(object sender, EventArgs e)
        {
            _client.PrtDefaultSystem = radioButtonLocal.Checked ? "on" : "off";
        }

        /// <summary>
        /// The scaling buttons write only when checked and otherwise keep PageScaling, so the event
        /// from the button being unchecked cannot overwrite the new choice: clicking Fit while
        /// Original was checked ends with "fit" whichever event fires first.
        /// </summary>
        private void radioButtonOriginal_CheckedChanged(object sender, EventArgs e)
        {
            _client.PageScaling = radioButtonOriginal.Checked ? "noscale" : _client.PageScaling;
        }

        private void radioButtonFit_CheckedChanged(object sender, EventArgs e)
        {
            _client.PageScaling = radioButtonFit.Checked ? "fit" : _client.PageScaling;
        }

        private void radioButtonShrink_CheckedChanged(object sender, EventArgs e)
        {
            _client.PageScaling = radioButtonShrink.Checked ? "shrink" : _client.PageScaling;
        }

        /// <summary>
        /// Unticking disks disables the drive list and "All" but leaves SelectDisk as it was; the
        /// refresh is needed because the Universal Printer panels depend on this box.
        /// </summary>
        private void checkBoxDisks_CheckedChanged(object sender, EventArgs e)
        {
            _client.Disk = checkBoxDisks.Checked ? "on" : "off";
            checkBoxComboBoxDisks.Enabled = checkBoxDisks.Checked;
            checkBoxAllDisks.Enabled = checkBoxDisks.Checked;
            RefreshPrinterState();
        }

        /// <summary>
        /// Runs once per item toggled, including each item changed inside the loops of the "All"
        /// and "Clear" handlers.
        /// </summary>
        private void checkBoxComboBoxDisks_CheckBoxCheckedChanged(object sender, EventArgs e)
        {
            RefreshPrinterState();
            // Unticking any drive unticks "All"; that handler does nothing on uncheck, so the
            // other items keep their state.
            if (sender is PresentationControls.CheckBoxComboBoxItem comboItem && !comboItem.Checked)
            {
                checkBoxAllDisks.Checked = false;
            }

            // Written after every toggle; the "All" and "Clear" handlers overwrite it once their
            // loops finish.
            _client.SelectDisk = checkBoxComboBoxDisks.Text;
        }

        /// <summary>
        /// Unchecking "All" is ignored here; the items stay ticked until unticked one by one or
        /// cleared.
        /// </summary>
        private void checkBoxAllDisks_CheckedChanged(object sender, EventArgs e)
        {
            if (checkBoxAllDisks.Checked)
            {
                foreach (var comboItem in checkBoxComboBoxDisks.CheckBoxItems)
                {
                    comboItem.Checked = true;
                }
                // Must come after the loop, since each item checked in it rewrote SelectDisk with
                // the combo text.
                _client.SelectDisk = "all";
            }
        }

        /// <summary>
        /// Each item unticked fires the item handler, which unticks "All", refreshes the panels (C:
        /// now off hides them) and writes the combo text.
        /// </summary>
        private void linkLabelClear_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            foreach (var comboItem in checkBoxComboBoxDisks.CheckBoxItems)
            {
                comboItem.Checked = false;
            }
            // Written last, so the empty string is the final value after the loop's writes.
            _client.SelectDisk = "";
        }

        /// <summary>
        /// Refreshes before writing Prt; the hint's visibility reads the checkbox itself, not Prt.
        /// </summary>
        private void checkBoxPrinters_CheckedChanged(object sender, EventArgs e)
        {
            RefreshPrinterState();
            _client.Prt = checkBoxPrinters.Checked ? "on" : "off";
        }

        #endregion
    }
}
