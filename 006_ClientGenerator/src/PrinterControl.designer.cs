using Common;
using PresentationControls;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ClientGenerator
{
    public partial class PrinterControl
    {
        private IContainer components;

        private TableLayoutPanel tableLayoutPanel1;
        private RoundPanel roundPanelUP;
        private Label labelPrinter;
        private TableLayoutPanel tableLayoutPanelAction;
        private Label labelAction;
        private RadioButton radioButtonPreview;
        private Label labelPreview;
        private RadioButton radioButtonDefault;
        private Label labelDefault;
        private RadioButton radioButtonLocal;
        private Label labelLocal;
        private RoundButton roundButtonPrinter;
        private Label labelScalling;
        private TableLayoutPanel tableLayoutPanelScaling;
        private RadioButton radioButtonOriginal;
        private RadioButton radioButtonFit;
        private RadioButton radioButtonShrink;
        private RoundPanel roundPanelNoUP;
        private Label labelNoUP;
        private TableLayoutPanel roundPanelLD;
        private CheckBox checkBoxPrinters;
        private Label labelLDinfo;
        private FlowLayoutPanel flowLayoutPanelDisks;
        private CheckBox checkBoxDisks;
        private CheckBoxComboBox checkBoxComboBoxDisks;
        private CheckBox checkBoxAllDisks;
        private LinkLabel linkLabelClear;
        private Label labelPrinters;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            PresentationControls.CheckBoxProperties checkBoxProperties1 = new PresentationControls.CheckBoxProperties();
            tableLayoutPanel1 = new TableLayoutPanel();
            roundPanelUP = new RoundPanel();
            tableLayoutPanelScaling = new TableLayoutPanel();
            radioButtonOriginal = new RadioButton();
            radioButtonFit = new RadioButton();
            radioButtonShrink = new RadioButton();
            labelScalling = new Label();
            labelPrinter = new Label();
            tableLayoutPanelAction = new TableLayoutPanel();
            labelAction = new Label();
            radioButtonPreview = new RadioButton();
            labelPreview = new Label();
            radioButtonDefault = new RadioButton();
            labelDefault = new Label();
            radioButtonLocal = new RadioButton();
            labelLocal = new Label();
            roundButtonPrinter = new RoundButton();
            roundPanelNoUP = new RoundPanel();
            labelNoUP = new Label();
            roundPanelLD = new TableLayoutPanel();
            checkBoxPrinters = new CheckBox();
            labelLDinfo = new Label();
            flowLayoutPanelDisks = new FlowLayoutPanel();
            checkBoxDisks = new CheckBox();
            checkBoxComboBoxDisks = new PresentationControls.CheckBoxComboBox();
            checkBoxAllDisks = new CheckBox();
            linkLabelClear = new LinkLabel();
            labelPrinters = new Label();
            tableLayoutPanel1.SuspendLayout();
            roundPanelUP.SuspendLayout();
            tableLayoutPanelScaling.SuspendLayout();
            tableLayoutPanelAction.SuspendLayout();
            roundPanelNoUP.SuspendLayout();
            roundPanelLD.SuspendLayout();
            flowLayoutPanelDisks.SuspendLayout();
            SuspendLayout();
            // 
            // tableLayoutPanel1
            // 
            tableLayoutPanel1.BackColor = Color.FromArgb(255, 253, 251);
            tableLayoutPanel1.ColumnCount = 1;
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            tableLayoutPanel1.Controls.Add(roundPanelUP, 0, 1);
            tableLayoutPanel1.Controls.Add(roundPanelLD, 0, 0);
            tableLayoutPanel1.Dock = DockStyle.Fill;
            tableLayoutPanel1.Location = new Point(0, 0);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            tableLayoutPanel1.Padding = new Padding(10, 10, 10, 0);
            tableLayoutPanel1.RowCount = 2;
            tableLayoutPanel1.RowStyles.Add(new RowStyle());
            tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            tableLayoutPanel1.Size = new Size(645, 610);
            tableLayoutPanel1.TabIndex = 0;
            // 
            // roundPanelUP
            // 
            roundPanelUP.AutoSize = true;
            roundPanelUP.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            roundPanelUP.BackColor = Color.White;
            roundPanelUP.BorderRadius = 10;
            roundPanelUP.BorderSize = 1;
            roundPanelUP.ColumnCount = 2;
            roundPanelUP.ColumnStyles.Add(new ColumnStyle());
            roundPanelUP.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            roundPanelUP.Controls.Add(tableLayoutPanelScaling, 0, 3);
            roundPanelUP.Controls.Add(labelPrinter, 1, 0);
            roundPanelUP.Controls.Add(tableLayoutPanelAction, 0, 2);
            roundPanelUP.Controls.Add(roundButtonPrinter, 0, 0);
            roundPanelUP.Controls.Add(roundPanelNoUP, 0, 1);
            roundPanelUP.Dock = DockStyle.Top;
            roundPanelUP.ForeColor = Color.FromArgb(216, 222, 228);
            roundPanelUP.Location = new Point(13, 106);
            roundPanelUP.Margin = new Padding(3, 10, 3, 3);
            roundPanelUP.Name = "roundPanelUP";
            roundPanelUP.Padding = new Padding(10, 10, 10, 10);
            roundPanelUP.RowCount = 4;
            roundPanelUP.RowStyles.Add(new RowStyle());
            roundPanelUP.RowStyles.Add(new RowStyle());
            roundPanelUP.RowStyles.Add(new RowStyle());
            roundPanelUP.RowStyles.Add(new RowStyle());
            roundPanelUP.Size = new Size(619, 326);
            roundPanelUP.TabIndex = 0;
            // 
            // tableLayoutPanelScaling
            // 
            tableLayoutPanelScaling.AutoSize = true;
            tableLayoutPanelScaling.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            tableLayoutPanelScaling.BackColor = Color.White;
            tableLayoutPanelScaling.ColumnCount = 3;
            roundPanelUP.SetColumnSpan(tableLayoutPanelScaling, 2);
            tableLayoutPanelScaling.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanelScaling.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanelScaling.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            tableLayoutPanelScaling.Controls.Add(radioButtonOriginal, 2, 0);
            tableLayoutPanelScaling.Controls.Add(radioButtonFit, 2, 1);
            tableLayoutPanelScaling.Controls.Add(radioButtonShrink, 2, 2);
            tableLayoutPanelScaling.Controls.Add(labelScalling, 0, 0);
            tableLayoutPanelScaling.Dock = DockStyle.Top;
            tableLayoutPanelScaling.ForeColor = Color.White;
            tableLayoutPanelScaling.Location = new Point(10, 235);
            tableLayoutPanelScaling.Margin = new Padding(0, 0, 0, 0);
            tableLayoutPanelScaling.Name = "tableLayoutPanelScaling";
            tableLayoutPanelScaling.RowCount = 2;
            tableLayoutPanelScaling.RowStyles.Add(new RowStyle());
            tableLayoutPanelScaling.RowStyles.Add(new RowStyle());
            tableLayoutPanelScaling.RowStyles.Add(new RowStyle());
            tableLayoutPanelScaling.Size = new Size(599, 81);
            tableLayoutPanelScaling.TabIndex = 39;
            tableLayoutPanelScaling.Visible = false;
            // 
            // radioButtonOriginal
            // 
            radioButtonOriginal.Anchor = AnchorStyles.Left;
            radioButtonOriginal.AutoSize = true;
            radioButtonOriginal.Font = new Font("Segoe UI Semibold", 9.75F, FontStyle.Bold);
            radioButtonOriginal.ForeColor = Color.FromArgb(64, 64, 64);
            radioButtonOriginal.Location = new Point(62, 3);
            radioButtonOriginal.Name = "radioButtonOriginal";
            radioButtonOriginal.Size = new Size(163, 21);
            radioButtonOriginal.TabIndex = 3;
            radioButtonOriginal.TabStop = true;
            radioButtonOriginal.Text = "Use original page sizes";
            radioButtonOriginal.UseVisualStyleBackColor = true;
            radioButtonOriginal.CheckedChanged += radioButtonOriginal_CheckedChanged;
            // 
            // radioButtonFit
            // 
            radioButtonFit.Anchor = AnchorStyles.Left;
            radioButtonFit.AutoSize = true;
            radioButtonFit.Font = new Font("Segoe UI Semibold", 9.75F, FontStyle.Bold);
            radioButtonFit.ForeColor = Color.FromArgb(64, 64, 64);
            radioButtonFit.Location = new Point(62, 30);
            radioButtonFit.Name = "radioButtonFit";
            radioButtonFit.Size = new Size(186, 21);
            radioButtonFit.TabIndex = 4;
            radioButtonFit.TabStop = true;
            radioButtonFit.Text = "Fit pages to printable area";
            radioButtonFit.UseVisualStyleBackColor = true;
            radioButtonFit.CheckedChanged += radioButtonFit_CheckedChanged;
            // 
            // radioButtonShrink
            // 
            radioButtonShrink.Anchor = AnchorStyles.Left;
            radioButtonShrink.AutoSize = true;
            radioButtonShrink.Font = new Font("Segoe UI Semibold", 9.75F, FontStyle.Bold);
            radioButtonShrink.ForeColor = Color.FromArgb(64, 64, 64);
            radioButtonShrink.Location = new Point(62, 57);
            radioButtonShrink.Name = "radioButtonShrink";
            radioButtonShrink.Size = new Size(292, 21);
            radioButtonShrink.TabIndex = 5;
            radioButtonShrink.TabStop = true;
            radioButtonShrink.Text = "Shrink pages to printable area (if necessary)";
            radioButtonShrink.UseVisualStyleBackColor = true;
            radioButtonShrink.CheckedChanged += radioButtonShrink_CheckedChanged;
            // 
            // labelScalling
            // 
            labelScalling.Anchor = AnchorStyles.Left;
            labelScalling.AutoSize = true;
            labelScalling.Font = new Font("Segoe UI Semibold", 9.75F, FontStyle.Bold);
            labelScalling.ForeColor = Color.FromArgb(64, 64, 64);
            labelScalling.Location = new Point(0, 5);
            labelScalling.Margin = new Padding(0, 0, 3, 0);
            labelScalling.Name = "labelScalling";
            labelScalling.Size = new Size(56, 17);
            labelScalling.TabIndex = 29;
            labelScalling.Text = "Scalling:";
            // 
            // labelPrinter
            // 
            labelPrinter.Anchor = AnchorStyles.Left;
            labelPrinter.AutoSize = true;
            labelPrinter.Font = new Font("Segoe UI Semibold", 12F, FontStyle.Bold);
            labelPrinter.ForeColor = Color.FromArgb(31, 41, 55);
            labelPrinter.Location = new Point(43, 14);
            labelPrinter.Name = "labelPrinter";
            labelPrinter.Size = new Size(129, 21);
            labelPrinter.TabIndex = 14;
            labelPrinter.Text = "Universal Printer";
            // 
            // tableLayoutPanelAction
            // 
            tableLayoutPanelAction.AutoSize = true;
            tableLayoutPanelAction.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            tableLayoutPanelAction.BackColor = Color.White;
            tableLayoutPanelAction.ColumnCount = 3;
            roundPanelUP.SetColumnSpan(tableLayoutPanelAction, 2);
            tableLayoutPanelAction.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanelAction.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanelAction.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            tableLayoutPanelAction.Controls.Add(labelAction, 0, 0);
            tableLayoutPanelAction.Controls.Add(radioButtonPreview, 2, 0);
            tableLayoutPanelAction.Controls.Add(labelPreview, 2, 1);
            tableLayoutPanelAction.Controls.Add(radioButtonDefault, 2, 2);
            tableLayoutPanelAction.Controls.Add(labelDefault, 2, 3);
            tableLayoutPanelAction.Controls.Add(radioButtonLocal, 2, 4);
            tableLayoutPanelAction.Controls.Add(labelLocal, 2, 5);
            tableLayoutPanelAction.Dock = DockStyle.Top;
            tableLayoutPanelAction.ForeColor = Color.White;
            tableLayoutPanelAction.Location = new Point(10, 89);
            tableLayoutPanelAction.Margin = new Padding(0, 0, 0, 0);
            tableLayoutPanelAction.Name = "tableLayoutPanelAction";
            tableLayoutPanelAction.RowCount = 6;
            tableLayoutPanelAction.RowStyles.Add(new RowStyle());
            tableLayoutPanelAction.RowStyles.Add(new RowStyle());
            tableLayoutPanelAction.RowStyles.Add(new RowStyle());
            tableLayoutPanelAction.RowStyles.Add(new RowStyle());
            tableLayoutPanelAction.RowStyles.Add(new RowStyle());
            tableLayoutPanelAction.RowStyles.Add(new RowStyle());
            tableLayoutPanelAction.RowStyles.Add(new RowStyle(SizeType.Absolute, 20F));
            tableLayoutPanelAction.RowStyles.Add(new RowStyle(SizeType.Absolute, 20F));
            tableLayoutPanelAction.Size = new Size(599, 146);
            tableLayoutPanelAction.TabIndex = 2;
            tableLayoutPanelAction.Visible = false;
            // 
            // labelAction
            // 
            labelAction.Anchor = AnchorStyles.Left;
            labelAction.AutoSize = true;
            tableLayoutPanelAction.SetColumnSpan(labelAction, 2);
            labelAction.Font = new Font("Segoe UI Semibold", 9.75F, FontStyle.Bold);
            labelAction.ForeColor = Color.FromArgb(64, 64, 64);
            labelAction.Location = new Point(0, 5);
            labelAction.Margin = new Padding(0, 0, 3, 0);
            labelAction.Name = "labelAction";
            labelAction.Size = new Size(50, 17);
            labelAction.TabIndex = 30;
            labelAction.Text = "Action:";
            // 
            // radioButtonPreview
            // 
            radioButtonPreview.Anchor = AnchorStyles.Left;
            radioButtonPreview.AutoSize = true;
            radioButtonPreview.Font = new Font("Segoe UI Semibold", 9.75F, FontStyle.Bold);
            radioButtonPreview.ForeColor = Color.FromArgb(64, 64, 64);
            radioButtonPreview.Location = new Point(56, 3);
            radioButtonPreview.Name = "radioButtonPreview";
            radioButtonPreview.Size = new Size(73, 21);
            radioButtonPreview.TabIndex = 0;
            radioButtonPreview.TabStop = true;
            radioButtonPreview.Text = "Preview";
            radioButtonPreview.UseVisualStyleBackColor = true;
            radioButtonPreview.CheckedChanged += radioButtonPreview_CheckedChanged;
            // 
            // labelPreview
            // 
            labelPreview.AutoSize = true;
            labelPreview.Font = new Font("Segoe UI", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            labelPreview.ForeColor = Color.FromArgb(64, 64, 64);
            labelPreview.Location = new Point(73, 27);
            labelPreview.Margin = new Padding(20, 0, 3, 0);
            labelPreview.Name = "labelPreview";
            labelPreview.Size = new Size(507, 26);
            labelPreview.TabIndex = 16;
            labelPreview.Text = "The document will be rendered as a PDF and the local Acrobat Reader will open the file. The user can print it, or save a copy on his local disk drive";
            // 
            // radioButtonDefault
            // 
            radioButtonDefault.Anchor = AnchorStyles.Left;
            radioButtonDefault.AutoSize = true;
            radioButtonDefault.Font = new Font("Segoe UI Semibold", 9.75F, FontStyle.Bold);
            radioButtonDefault.ForeColor = Color.FromArgb(64, 64, 64);
            radioButtonDefault.Location = new Point(56, 56);
            radioButtonDefault.Name = "radioButtonDefault";
            radioButtonDefault.Size = new Size(166, 21);
            radioButtonDefault.TabIndex = 1;
            radioButtonDefault.TabStop = true;
            radioButtonDefault.Text = "Print on default printer";
            radioButtonDefault.UseVisualStyleBackColor = true;
            radioButtonDefault.CheckedChanged += radioButtonDefault_CheckedChanged;
            // 
            // labelDefault
            // 
            labelDefault.AutoSize = true;
            labelDefault.Font = new Font("Segoe UI", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            labelDefault.ForeColor = Color.FromArgb(64, 64, 64);
            labelDefault.Location = new Point(73, 80);
            labelDefault.Margin = new Padding(20, 0, 3, 0);
            labelDefault.Name = "labelDefault";
            labelDefault.Size = new Size(499, 26);
            labelDefault.TabIndex = 22;
            labelDefault.Text = "The document will be automatically pushed to the user’s default printer (the local print driver is included).";
            // 
            // radioButtonLocal
            // 
            radioButtonLocal.Anchor = AnchorStyles.Left;
            radioButtonLocal.AutoSize = true;
            radioButtonLocal.Font = new Font("Segoe UI Semibold", 9.75F, FontStyle.Bold);
            radioButtonLocal.ForeColor = Color.FromArgb(64, 64, 64);
            radioButtonLocal.Location = new Point(56, 109);
            radioButtonLocal.Name = "radioButtonLocal";
            radioButtonLocal.Size = new Size(137, 21);
            radioButtonLocal.TabIndex = 2;
            radioButtonLocal.TabStop = true;
            radioButtonLocal.Text = "Select local printer";
            radioButtonLocal.UseVisualStyleBackColor = true;
            radioButtonLocal.CheckedChanged += radioButtonLocal_CheckedChanged;
            // 
            // labelLocal
            // 
            labelLocal.AutoSize = true;
            labelLocal.Font = new Font("Segoe UI", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            labelLocal.ForeColor = Color.FromArgb(64, 64, 64);
            labelLocal.Location = new Point(73, 133);
            labelLocal.Margin = new Padding(20, 0, 3, 0);
            labelLocal.Name = "labelLocal";
            labelLocal.Size = new Size(403, 13);
            labelLocal.TabIndex = 25;
            labelLocal.Text = "The user can select one of his local printers (the local print driver is included).";
            // 
            // roundButtonPrinter
            // 
            roundButtonPrinter.BorderRadius = 10;
            roundButtonPrinter.BorderSize = 0;
            roundButtonPrinter.Cursor = Cursors.Arrow;
            roundButtonPrinter.FlatAppearance.BorderSize = 0;
            roundButtonPrinter.FlatStyle = FlatStyle.Flat;
            roundButtonPrinter.ForeColor = Color.White;
            roundButtonPrinter.Image = (Image)Properties.Resources.print;
            roundButtonPrinter.IsCompletelyRound = false;
            roundButtonPrinter.Location = new Point(10, 10);
            roundButtonPrinter.Margin = new Padding(0, 0, 0, 0);
            roundButtonPrinter.Name = "roundButtonPrinter";
            roundButtonPrinter.Size = new Size(30, 30);
            roundButtonPrinter.SquareSide = RoundButton.SquareSideOption.None;
            roundButtonPrinter.TabIndex = 13;
            roundButtonPrinter.TabStop = false;
            roundButtonPrinter.Theme = RoundButton.ThemeType.MelvoVoOrange;
            roundButtonPrinter.UseVisualStyleBackColor = true;
            // 
            // roundPanelNoUP
            // 
            roundPanelNoUP.AutoSize = true;
            roundPanelNoUP.BackColor = Color.FromArgb(255, 242, 204);
            roundPanelNoUP.BorderRadius = 10;
            roundPanelNoUP.BorderSize = 1;
            roundPanelNoUP.ColumnCount = 1;
            roundPanelUP.SetColumnSpan(roundPanelNoUP, 2);
            roundPanelNoUP.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            roundPanelNoUP.Controls.Add(labelNoUP, 0, 0);
            roundPanelNoUP.Dock = DockStyle.Top;
            roundPanelNoUP.ForeColor = Color.FromArgb(255, 204, 51);
            roundPanelNoUP.Location = new Point(10, 50);
            roundPanelNoUP.Margin = new Padding(0, 10, 0, 0);
            roundPanelNoUP.Name = "roundPanelNoUP";
            roundPanelNoUP.Padding = new Padding(10);
            roundPanelNoUP.RowCount = 1;
            roundPanelNoUP.RowStyles.Add(new RowStyle(SizeType.Percent, 50F));
            roundPanelNoUP.Size = new Size(599, 39);
            roundPanelNoUP.TabIndex = 38;
            roundPanelNoUP.Visible = false;
            // 
            // labelNoUP
            // 
            labelNoUP.AutoSize = true;
            roundPanelNoUP.SetColumnSpan(labelNoUP, 2);
            labelNoUP.Font = new Font("Segoe UI", 8.25F, FontStyle.Bold, GraphicsUnit.Point, 0);
            labelNoUP.ForeColor = Color.Black;
            labelNoUP.Location = new Point(10, 13);
            labelNoUP.Margin = new Padding(0, 3, 3, 3);
            labelNoUP.Name = "labelNoUP";
            labelNoUP.Size = new Size(328, 13);
            labelNoUP.TabIndex = 16;
            labelNoUP.Text = "Enable C: drive mapping to activate Universal Printer features.";
            // 
            // roundPanelLD
            // 
            roundPanelLD.AutoSize = true;
            roundPanelLD.BackColor = Color.White;
            roundPanelLD.ColumnCount = 3;
            roundPanelLD.ColumnStyles.Add(new ColumnStyle());
            roundPanelLD.ColumnStyles.Add(new ColumnStyle());
            roundPanelLD.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            roundPanelLD.Controls.Add(checkBoxPrinters, 0, 2);
            roundPanelLD.Controls.Add(labelLDinfo, 0, 0);
            roundPanelLD.Controls.Add(flowLayoutPanelDisks, 0, 1);
            roundPanelLD.Controls.Add(labelPrinters, 0, 3);
            roundPanelLD.Dock = DockStyle.Top;
            roundPanelLD.ForeColor = Color.FromArgb(216, 222, 228);
            roundPanelLD.Location = new Point(10, 10);
            roundPanelLD.Margin = new Padding(0, 0, 0, 0);
            roundPanelLD.Name = "roundPanelLD";
            roundPanelLD.RowCount = 8;
            roundPanelLD.RowStyles.Add(new RowStyle());
            roundPanelLD.RowStyles.Add(new RowStyle());
            roundPanelLD.RowStyles.Add(new RowStyle());
            roundPanelLD.RowStyles.Add(new RowStyle());
            roundPanelLD.RowStyles.Add(new RowStyle());
            roundPanelLD.RowStyles.Add(new RowStyle());
            roundPanelLD.RowStyles.Add(new RowStyle());
            roundPanelLD.RowStyles.Add(new RowStyle());
            roundPanelLD.RowStyles.Add(new RowStyle(SizeType.Absolute, 20F));
            roundPanelLD.Size = new Size(625, 86);
            roundPanelLD.TabIndex = 1;
            // 
            // checkBoxPrinters
            // 
            checkBoxPrinters.AutoSize = true;
            roundPanelLD.SetColumnSpan(checkBoxPrinters, 3);
            checkBoxPrinters.Font = new Font("Segoe UI Semibold", 9.75F, FontStyle.Bold);
            checkBoxPrinters.ForeColor = Color.FromArgb(64, 64, 64);
            checkBoxPrinters.Location = new Point(3, 49);
            checkBoxPrinters.Name = "checkBoxPrinters";
            checkBoxPrinters.Size = new Size(108, 21);
            checkBoxPrinters.TabIndex = 2;
            checkBoxPrinters.Text = "Local Printers";
            checkBoxPrinters.UseVisualStyleBackColor = true;
            checkBoxPrinters.CheckedChanged += checkBoxPrinters_CheckedChanged;
            // 
            // labelLDinfo
            // 
            labelLDinfo.AutoSize = true;
            roundPanelLD.SetColumnSpan(labelLDinfo, 3);
            labelLDinfo.Font = new Font("Segoe UI", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            labelLDinfo.ForeColor = Color.FromArgb(64, 64, 64);
            labelLDinfo.Location = new Point(0, 3);
            labelLDinfo.Margin = new Padding(0, 3, 3, 3);
            labelLDinfo.Name = "labelLDinfo";
            labelLDinfo.Size = new Size(126, 13);
            labelLDinfo.TabIndex = 0;
            labelLDinfo.Text = "Use in Remote Session:";
            // 
            // flowLayoutPanelDisks
            // 
            flowLayoutPanelDisks.AutoSize = true;
            roundPanelLD.SetColumnSpan(flowLayoutPanelDisks, 3);
            flowLayoutPanelDisks.Controls.Add(checkBoxDisks);
            flowLayoutPanelDisks.Controls.Add(checkBoxComboBoxDisks);
            flowLayoutPanelDisks.Controls.Add(checkBoxAllDisks);
            flowLayoutPanelDisks.Controls.Add(linkLabelClear);
            flowLayoutPanelDisks.Location = new Point(0, 19);
            flowLayoutPanelDisks.Margin = new Padding(0, 0, 0, 0);
            flowLayoutPanelDisks.Name = "flowLayoutPanelDisks";
            flowLayoutPanelDisks.Size = new Size(259, 27);
            flowLayoutPanelDisks.TabIndex = 1;
            // 
            // checkBoxDisks
            // 
            checkBoxDisks.Anchor = AnchorStyles.Left;
            checkBoxDisks.AutoSize = true;
            checkBoxDisks.Font = new Font("Segoe UI Semibold", 9.75F, FontStyle.Bold);
            checkBoxDisks.ForeColor = Color.FromArgb(64, 64, 64);
            checkBoxDisks.Location = new Point(3, 3);
            checkBoxDisks.Name = "checkBoxDisks";
            checkBoxDisks.Size = new Size(61, 21);
            checkBoxDisks.TabIndex = 0;
            checkBoxDisks.Text = "Disks:";
            checkBoxDisks.UseVisualStyleBackColor = true;
            checkBoxDisks.CheckedChanged += checkBoxDisks_CheckedChanged;
            // 
            // checkBoxComboBoxDisks
            // 
            checkBoxComboBoxDisks.Anchor = AnchorStyles.Left;
            checkBoxProperties1.ForeColor = SystemColors.ControlText;
            checkBoxComboBoxDisks.CheckBoxProperties = checkBoxProperties1;
            checkBoxComboBoxDisks.DisplayMemberSingleItem = "";
            checkBoxComboBoxDisks.DropDownStyle = ComboBoxStyle.DropDownList;
            checkBoxComboBoxDisks.Font = new Font("Segoe UI Semibold", 9.75F, FontStyle.Bold);
            checkBoxComboBoxDisks.FormattingEnabled = true;
            checkBoxComboBoxDisks.Location = new Point(70, 1);
            checkBoxComboBoxDisks.Margin = new Padding(3, 0, 3, 0);
            checkBoxComboBoxDisks.Name = "checkBoxComboBoxDisks";
            checkBoxComboBoxDisks.Size = new Size(100, 25);
            checkBoxComboBoxDisks.TabIndex = 1;
            checkBoxComboBoxDisks.CheckBoxCheckedChanged += checkBoxComboBoxDisks_CheckBoxCheckedChanged;
            // 
            // checkBoxAllDisks
            // 
            checkBoxAllDisks.Anchor = AnchorStyles.Left;
            checkBoxAllDisks.AutoSize = true;
            checkBoxAllDisks.Font = new Font("Segoe UI Semibold", 9.75F, FontStyle.Bold);
            checkBoxAllDisks.ForeColor = Color.FromArgb(64, 64, 64);
            checkBoxAllDisks.Location = new Point(176, 3);
            checkBoxAllDisks.Margin = new Padding(3, 3, 0, 3);
            checkBoxAllDisks.Name = "checkBoxAllDisks";
            checkBoxAllDisks.Size = new Size(42, 21);
            checkBoxAllDisks.TabIndex = 2;
            checkBoxAllDisks.Text = "All";
            checkBoxAllDisks.UseVisualStyleBackColor = true;
            checkBoxAllDisks.CheckedChanged += checkBoxAllDisks_CheckedChanged;
            // 
            // linkLabelClear
            // 
            linkLabelClear.ActiveLinkColor = Color.FromArgb(254, 129, 58);
            linkLabelClear.Anchor = AnchorStyles.Left;
            linkLabelClear.AutoSize = true;
            linkLabelClear.Font = new Font("Segoe UI Semibold", 9.75F, FontStyle.Bold);
            linkLabelClear.LinkColor = Color.FromArgb(49, 68, 95);
            linkLabelClear.Location = new Point(218, 4);
            linkLabelClear.Margin = new Padding(0, 0, 3, 2);
            linkLabelClear.Name = "linkLabelClear";
            linkLabelClear.Size = new Size(38, 17);
            linkLabelClear.TabIndex = 3;
            linkLabelClear.TabStop = true;
            linkLabelClear.Text = "Clear";
            linkLabelClear.LinkClicked += linkLabelClear_LinkClicked;
            // 
            // labelPrinters
            // 
            labelPrinters.AutoSize = true;
            roundPanelLD.SetColumnSpan(labelPrinters, 3);
            labelPrinters.Font = new Font("Segoe UI", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            labelPrinters.ForeColor = Color.FromArgb(64, 64, 64);
            labelPrinters.Location = new Point(20, 73);
            labelPrinters.Margin = new Padding(20, 0, 3, 0);
            labelPrinters.Name = "labelPrinters";
            labelPrinters.Size = new Size(471, 13);
            labelPrinters.TabIndex = 3;
            labelPrinters.Text = "Neither Universal Printer nor Virtual Printer is currently available. Check to enable printing.";
            labelPrinters.Visible = false;
            // 
            // PrinterControl
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(tableLayoutPanel1);
            Name = "PrinterControl";
            Size = new Size(645, 610);
            tableLayoutPanel1.ResumeLayout(false);
            tableLayoutPanel1.PerformLayout();
            roundPanelUP.ResumeLayout(false);
            roundPanelUP.PerformLayout();
            tableLayoutPanelScaling.ResumeLayout(false);
            tableLayoutPanelScaling.PerformLayout();
            tableLayoutPanelAction.ResumeLayout(false);
            tableLayoutPanelAction.PerformLayout();
            roundPanelNoUP.ResumeLayout(false);
            roundPanelNoUP.PerformLayout();
            roundPanelLD.ResumeLayout(false);
            roundPanelLD.PerformLayout();
            flowLayoutPanelDisks.ResumeLayout(false);
            flowLayoutPanelDisks.PerformLayout();
            ResumeLayout(false);
        }
    }
}
