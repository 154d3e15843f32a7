namespace ClientGenerator
{
    partial class SecurityControl
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            flowLayoutPanelSecurity = new System.Windows.Forms.FlowLayoutPanel();
            roundPanel1 = new Common.RoundPanel();
            labelTimeLimit = new System.Windows.Forms.Label();
            labelLockSNumber = new System.Windows.Forms.Label();
            checkBoxLockSNumber = new System.Windows.Forms.CheckBox();
            textBoxLockPC = new System.Windows.Forms.TextBox();
            labelSecurity = new System.Windows.Forms.Label();
            roundButtonSecurity = new Common.RoundButton();
            labelRDG = new System.Windows.Forms.Label();
            checkBoxRDG = new System.Windows.Forms.CheckBox();
            labelLockPC = new System.Windows.Forms.Label();
            checkBoxLockPC = new System.Windows.Forms.CheckBox();
            textBoxLockSNumber = new System.Windows.Forms.TextBox();
            flowLayoutPanel2 = new System.Windows.Forms.FlowLayoutPanel();
            checkBoxTimeLimit = new System.Windows.Forms.CheckBox();
            textBoxTimeLimit = new System.Windows.Forms.TextBox();
            labelDays = new System.Windows.Forms.Label();
            flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            labelServerName = new System.Windows.Forms.Label();
            textBoxServerName = new System.Windows.Forms.TextBox();
            roundPanelLB = new Common.RoundPanel();
            labelLoadBalancing = new System.Windows.Forms.Label();
            roundButton1 = new Common.RoundButton();
            checkBoxLB = new System.Windows.Forms.CheckBox();
            labelLB = new System.Windows.Forms.Label();
            textBoxLB = new System.Windows.Forms.TextBox();
            labelPort = new System.Windows.Forms.Label();
            flowLayoutPanelSecurity.SuspendLayout();
            roundPanel1.SuspendLayout();
            flowLayoutPanel2.SuspendLayout();
            flowLayoutPanel1.SuspendLayout();
            roundPanelLB.SuspendLayout();
            SuspendLayout();
            // 
            // flowLayoutPanelSecurity
            // 
            flowLayoutPanelSecurity.Controls.Add(roundPanel1);
            flowLayoutPanelSecurity.Controls.Add(roundPanelLB);
            flowLayoutPanelSecurity.Dock = System.Windows.Forms.DockStyle.Fill;
            flowLayoutPanelSecurity.Location = new System.Drawing.Point(0, 0);
            flowLayoutPanelSecurity.Name = "flowLayoutPanelSecurity";
            flowLayoutPanelSecurity.Padding = new System.Windows.Forms.Padding(10, 10, 10, 0);
            flowLayoutPanelSecurity.Size = new System.Drawing.Size(645, 610);
            flowLayoutPanelSecurity.TabIndex = 0;
            // 
            // roundPanel1
            // 
            roundPanel1.AutoSize = true;
            roundPanel1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            roundPanel1.BackColor = System.Drawing.Color.White;
            roundPanel1.BorderRadius = 10;
            roundPanel1.BorderSize = 1;
            roundPanel1.ColumnCount = 3;
            roundPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            roundPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            roundPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            roundPanel1.Controls.Add(labelTimeLimit, 0, 6);
            roundPanel1.Controls.Add(labelLockSNumber, 0, 4);
            roundPanel1.Controls.Add(checkBoxLockSNumber, 0, 3);
            roundPanel1.Controls.Add(textBoxLockPC, 2, 1);
            roundPanel1.Controls.Add(labelSecurity, 1, 0);
            roundPanel1.Controls.Add(roundButtonSecurity, 0, 0);
            roundPanel1.Controls.Add(labelRDG, 0, 8);
            roundPanel1.Controls.Add(checkBoxRDG, 0, 7);
            roundPanel1.Controls.Add(labelLockPC, 0, 2);
            roundPanel1.Controls.Add(checkBoxLockPC, 0, 1);
            roundPanel1.Controls.Add(textBoxLockSNumber, 2, 3);
            roundPanel1.Controls.Add(flowLayoutPanel2, 0, 5);
            roundPanel1.Controls.Add(flowLayoutPanel1, 0, 9);
            roundPanel1.Dock = System.Windows.Forms.DockStyle.Top;
            roundPanel1.ForeColor = System.Drawing.Color.FromArgb(216, 222, 228);
            roundPanel1.Location = new System.Drawing.Point(13, 13);
            roundPanel1.Name = "roundPanel1";
            roundPanel1.Padding = new System.Windows.Forms.Padding(10);
            roundPanel1.RowCount = 10;
            roundPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            roundPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            roundPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            roundPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            roundPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            roundPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            roundPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            roundPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            roundPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            roundPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            roundPanel1.Size = new System.Drawing.Size(619, 292);
            roundPanel1.TabIndex = 0;
            // 
            // labelTimeLimit
            // 
            labelTimeLimit.AutoSize = true;
            roundPanel1.SetColumnSpan(labelTimeLimit, 3);
            labelTimeLimit.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            labelTimeLimit.ForeColor = System.Drawing.Color.FromArgb(64, 64, 64);
            labelTimeLimit.Location = new System.Drawing.Point(30, 185);
            labelTimeLimit.Margin = new System.Windows.Forms.Padding(20, 0, 3, 0);
            labelTimeLimit.Name = "labelTimeLimit";
            labelTimeLimit.Size = new System.Drawing.Size(357, 13);
            labelTimeLimit.TabIndex = 5;
            labelTimeLimit.Text = "Disable this generated client after some days from the first use date.";
            // 
            // labelLockSNumber
            // 
            labelLockSNumber.AutoSize = true;
            roundPanel1.SetColumnSpan(labelLockSNumber, 3);
            labelLockSNumber.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            labelLockSNumber.ForeColor = System.Drawing.Color.FromArgb(64, 64, 64);
            labelLockSNumber.Location = new System.Drawing.Point(30, 128);
            labelLockSNumber.Margin = new System.Windows.Forms.Padding(20, 0, 3, 0);
            labelLockSNumber.Name = "labelLockSNumber";
            labelLockSNumber.Size = new System.Drawing.Size(571, 26);
            labelLockSNumber.TabIndex = 22;
            labelLockSNumber.Text = "The user can initiate a connection from any qualifying windows computer by inserting the USB key and using the connection program placed there by the administrator.";
            // 
            // checkBoxLockSNumber
            // 
            checkBoxLockSNumber.Anchor = System.Windows.Forms.AnchorStyles.Left;
            checkBoxLockSNumber.AutoSize = true;
            roundPanel1.SetColumnSpan(checkBoxLockSNumber, 2);
            checkBoxLockSNumber.Font = new System.Drawing.Font("Segoe UI Semibold", 9.75F, System.Drawing.FontStyle.Bold);
            checkBoxLockSNumber.ForeColor = System.Drawing.Color.FromArgb(64, 64, 64);
            checkBoxLockSNumber.Location = new System.Drawing.Point(13, 102);
            checkBoxLockSNumber.Name = "checkBoxLockSNumber";
            checkBoxLockSNumber.Size = new System.Drawing.Size(161, 21);
            checkBoxLockSNumber.TabIndex = 2;
            checkBoxLockSNumber.Text = "Lock on serial number";
            checkBoxLockSNumber.UseVisualStyleBackColor = true;
            // 
            // textBoxLockPC
            // 
            textBoxLockPC.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            textBoxLockPC.Enabled = false;
            textBoxLockPC.Font = new System.Drawing.Font("Segoe UI Semibold", 9.75F, System.Drawing.FontStyle.Bold);
            textBoxLockPC.Location = new System.Drawing.Point(180, 43);
            textBoxLockPC.Margin = new System.Windows.Forms.Padding(3, 3, 10, 3);
            textBoxLockPC.Name = "textBoxLockPC";
            textBoxLockPC.Size = new System.Drawing.Size(127, 25);
            textBoxLockPC.TabIndex = 1;
            textBoxLockPC.TextChanged += checkBoxLockPC_CheckedChanged;
            // 
            // labelSecurity
            // 
            labelSecurity.Anchor = System.Windows.Forms.AnchorStyles.Left;
            labelSecurity.AutoSize = true;
            roundPanel1.SetColumnSpan(labelSecurity, 2);
            labelSecurity.Font = new System.Drawing.Font("Segoe UI Semibold", 12F, System.Drawing.FontStyle.Bold);
            labelSecurity.ForeColor = System.Drawing.Color.FromArgb(31, 41, 55);
            labelSecurity.Location = new System.Drawing.Point(43, 14);
            labelSecurity.Name = "labelSecurity";
            labelSecurity.Size = new System.Drawing.Size(131, 21);
            labelSecurity.TabIndex = 14;
            labelSecurity.Text = "Security Options";
            // 
            // roundButtonSecurity
            // 
            roundButtonSecurity.BorderRadius = 10;
            roundButtonSecurity.BorderSize = 0;
            roundButtonSecurity.Cursor = System.Windows.Forms.Cursors.Arrow;
            roundButtonSecurity.FlatAppearance.BorderSize = 0;
            roundButtonSecurity.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            roundButtonSecurity.ForeColor = System.Drawing.Color.White;
            roundButtonSecurity.Image = Properties.Resources.shield_lock;
            roundButtonSecurity.IsCompletelyRound = false;
            roundButtonSecurity.Location = new System.Drawing.Point(10, 10);
            roundButtonSecurity.Margin = new System.Windows.Forms.Padding(0);
            roundButtonSecurity.Name = "roundButtonSecurity";
            roundButtonSecurity.Size = new System.Drawing.Size(30, 30);
            roundButtonSecurity.SquareSide = Common.RoundButton.SquareSideOption.None;
            roundButtonSecurity.TabIndex = 13;
            roundButtonSecurity.TabStop = false;
            roundButtonSecurity.Theme = Common.RoundButton.ThemeType.MelvoVoOrange;
            roundButtonSecurity.UseVisualStyleBackColor = true;
            // 
            // labelRDG
            // 
            labelRDG.AutoSize = true;
            roundPanel1.SetColumnSpan(labelRDG, 3);
            labelRDG.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            labelRDG.ForeColor = System.Drawing.Color.FromArgb(64, 64, 64);
            labelRDG.Location = new System.Drawing.Point(30, 225);
            labelRDG.Margin = new System.Windows.Forms.Padding(20, 0, 3, 0);
            labelRDG.Name = "labelRDG";
            labelRDG.Size = new System.Drawing.Size(370, 26);
            labelRDG.TabIndex = 7;
            labelRDG.Text = "Make sure to use the specified server's Domain Name of its IP address. \r\nMake sure the server has a valid SSL/TLS certificate installed.";
            // 
            // checkBoxRDG
            // 
            checkBoxRDG.AutoSize = true;
            roundPanel1.SetColumnSpan(checkBoxRDG, 3);
            checkBoxRDG.Font = new System.Drawing.Font("Segoe UI Semibold", 9.75F, System.Drawing.FontStyle.Bold);
            checkBoxRDG.ForeColor = System.Drawing.Color.FromArgb(64, 64, 64);
            checkBoxRDG.Location = new System.Drawing.Point(13, 201);
            checkBoxRDG.Name = "checkBoxRDG";
            checkBoxRDG.Size = new System.Drawing.Size(537, 21);
            checkBoxRDG.TabIndex = 6;
            checkBoxRDG.Text = "Use the targeted server as Remote Desktop Gateway (RDG) to encrypt data transfer";
            checkBoxRDG.UseVisualStyleBackColor = true;
            checkBoxRDG.CheckedChanged += checkBoxRDG_CheckedChanged;
            // 
            // labelLockPC
            // 
            labelLockPC.AutoSize = true;
            roundPanel1.SetColumnSpan(labelLockPC, 3);
            labelLockPC.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            labelLockPC.ForeColor = System.Drawing.Color.FromArgb(64, 64, 64);
            labelLockPC.Location = new System.Drawing.Point(30, 71);
            labelLockPC.Margin = new System.Windows.Forms.Padding(20, 0, 3, 0);
            labelLockPC.Name = "labelLockPC";
            labelLockPC.Size = new System.Drawing.Size(575, 26);
            labelLockPC.TabIndex = 16;
            labelLockPC.Text = "The user can only successfully connect from the computer whose name has been registered with the server for that user’s portable client connection.";
            // 
            // checkBoxLockPC
            // 
            checkBoxLockPC.Anchor = System.Windows.Forms.AnchorStyles.Left;
            checkBoxLockPC.AutoSize = true;
            roundPanel1.SetColumnSpan(checkBoxLockPC, 2);
            checkBoxLockPC.Font = new System.Drawing.Font("Segoe UI Semibold", 9.75F, System.Drawing.FontStyle.Bold);
            checkBoxLockPC.ForeColor = System.Drawing.Color.FromArgb(64, 64, 64);
            checkBoxLockPC.Location = new System.Drawing.Point(13, 45);
            checkBoxLockPC.Name = "checkBoxLockPC";
            checkBoxLockPC.Size = new System.Drawing.Size(132, 21);
            checkBoxLockPC.TabIndex = 0;
            checkBoxLockPC.Text = "Lock on PC name";
            checkBoxLockPC.UseVisualStyleBackColor = true;
            // 
            // textBoxLockSNumber
            // 
            textBoxLockSNumber.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            textBoxLockSNumber.Enabled = false;
            textBoxLockSNumber.Font = new System.Drawing.Font("Segoe UI Semibold", 9.75F, System.Drawing.FontStyle.Bold);
            textBoxLockSNumber.Location = new System.Drawing.Point(180, 100);
            textBoxLockSNumber.Margin = new System.Windows.Forms.Padding(3, 3, 10, 3);
            textBoxLockSNumber.Name = "textBoxLockSNumber";
            textBoxLockSNumber.Size = new System.Drawing.Size(127, 25);
            textBoxLockSNumber.TabIndex = 3;
            textBoxLockSNumber.TextChanged += checkBoxLockSNumber_CheckedChanged;
            // 
            // flowLayoutPanel2
            // 
            flowLayoutPanel2.AutoSize = true;
            flowLayoutPanel2.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            roundPanel1.SetColumnSpan(flowLayoutPanel2, 3);
            flowLayoutPanel2.Controls.Add(checkBoxTimeLimit);
            flowLayoutPanel2.Controls.Add(textBoxTimeLimit);
            flowLayoutPanel2.Controls.Add(labelDays);
            flowLayoutPanel2.Dock = System.Windows.Forms.DockStyle.Top;
            flowLayoutPanel2.Location = new System.Drawing.Point(10, 154);
            flowLayoutPanel2.Margin = new System.Windows.Forms.Padding(0);
            flowLayoutPanel2.Name = "flowLayoutPanel2";
            flowLayoutPanel2.Size = new System.Drawing.Size(599, 31);
            flowLayoutPanel2.TabIndex = 4;
            // 
            // checkBoxTimeLimit
            // 
            checkBoxTimeLimit.Anchor = System.Windows.Forms.AnchorStyles.Left;
            checkBoxTimeLimit.AutoSize = true;
            checkBoxTimeLimit.Font = new System.Drawing.Font("Segoe UI Semibold", 9.75F, System.Drawing.FontStyle.Bold);
            checkBoxTimeLimit.ForeColor = System.Drawing.Color.FromArgb(64, 64, 64);
            checkBoxTimeLimit.Location = new System.Drawing.Point(3, 5);
            checkBoxTimeLimit.Name = "checkBoxTimeLimit";
            checkBoxTimeLimit.Size = new System.Drawing.Size(89, 21);
            checkBoxTimeLimit.TabIndex = 0;
            checkBoxTimeLimit.Text = "Time limit:";
            checkBoxTimeLimit.UseVisualStyleBackColor = true;
            // 
            // textBoxTimeLimit
            // 
            textBoxTimeLimit.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            textBoxTimeLimit.Enabled = false;
            textBoxTimeLimit.Font = new System.Drawing.Font("Segoe UI Semibold", 9.75F, System.Drawing.FontStyle.Bold);
            textBoxTimeLimit.Location = new System.Drawing.Point(98, 3);
            textBoxTimeLimit.Margin = new System.Windows.Forms.Padding(3, 3, 10, 3);
            textBoxTimeLimit.Name = "textBoxTimeLimit";
            textBoxTimeLimit.Size = new System.Drawing.Size(60, 25);
            textBoxTimeLimit.TabIndex = 1;
            textBoxTimeLimit.TextChanged += checkBoxTimeLimit_CheckedChanged;
            textBoxTimeLimit.KeyPress += textBoxTimeLimit_KeyPress;
            // 
            // labelDays
            // 
            labelDays.Anchor = System.Windows.Forms.AnchorStyles.Left;
            labelDays.AutoSize = true;
            labelDays.Font = new System.Drawing.Font("Segoe UI Semibold", 9.75F, System.Drawing.FontStyle.Bold);
            labelDays.ForeColor = System.Drawing.Color.FromArgb(64, 64, 64);
            labelDays.Location = new System.Drawing.Point(168, 7);
            labelDays.Margin = new System.Windows.Forms.Padding(0, 0, 3, 0);
            labelDays.Name = "labelDays";
            labelDays.Size = new System.Drawing.Size(36, 17);
            labelDays.TabIndex = 2;
            labelDays.Text = "days";
            // 
            // flowLayoutPanel1
            // 
            flowLayoutPanel1.AutoSize = true;
            flowLayoutPanel1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            roundPanel1.SetColumnSpan(flowLayoutPanel1, 3);
            flowLayoutPanel1.Controls.Add(labelServerName);
            flowLayoutPanel1.Controls.Add(textBoxServerName);
            flowLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Top;
            flowLayoutPanel1.Location = new System.Drawing.Point(30, 251);
            flowLayoutPanel1.Margin = new System.Windows.Forms.Padding(20, 0, 0, 0);
            flowLayoutPanel1.Name = "flowLayoutPanel1";
            flowLayoutPanel1.Size = new System.Drawing.Size(579, 31);
            flowLayoutPanel1.TabIndex = 23;
            // 
            // labelServerName
            // 
            labelServerName.Anchor = System.Windows.Forms.AnchorStyles.Left;
            labelServerName.AutoSize = true;
            labelServerName.Font = new System.Drawing.Font("Segoe UI Semibold", 9.75F, System.Drawing.FontStyle.Bold);
            labelServerName.ForeColor = System.Drawing.Color.FromArgb(64, 64, 64);
            labelServerName.Location = new System.Drawing.Point(0, 7);
            labelServerName.Margin = new System.Windows.Forms.Padding(0, 0, 3, 0);
            labelServerName.Name = "labelServerName";
            labelServerName.Size = new System.Drawing.Size(90, 17);
            labelServerName.TabIndex = 3;
            labelServerName.Text = "Server Name:";
            // 
            // textBoxServerName
            // 
            textBoxServerName.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            textBoxServerName.Enabled = false;
            textBoxServerName.Font = new System.Drawing.Font("Segoe UI Semibold", 9.75F, System.Drawing.FontStyle.Bold);
            textBoxServerName.Location = new System.Drawing.Point(96, 3);
            textBoxServerName.Margin = new System.Windows.Forms.Padding(3, 3, 10, 3);
            textBoxServerName.Name = "textBoxServerName";
            textBoxServerName.Size = new System.Drawing.Size(234, 25);
            textBoxServerName.TabIndex = 4;
            textBoxServerName.TextChanged += textBoxServerName_TextChanged;
            // 
            // roundPanelLB
            // 
            roundPanelLB.AutoSize = true;
            roundPanelLB.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            roundPanelLB.BackColor = System.Drawing.Color.White;
            roundPanelLB.BorderRadius = 10;
            roundPanelLB.BorderSize = 1;
            roundPanelLB.ColumnCount = 3;
            roundPanelLB.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            roundPanelLB.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            roundPanelLB.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            roundPanelLB.Controls.Add(labelLoadBalancing, 1, 0);
            roundPanelLB.Controls.Add(roundButton1, 0, 0);
            roundPanelLB.Controls.Add(checkBoxLB, 0, 1);
            roundPanelLB.Controls.Add(labelLB, 1, 2);
            roundPanelLB.Controls.Add(textBoxLB, 1, 4);
            roundPanelLB.Controls.Add(labelPort, 0, 4);
            roundPanelLB.Dock = System.Windows.Forms.DockStyle.Top;
            roundPanelLB.ForeColor = System.Drawing.Color.FromArgb(216, 222, 228);
            roundPanelLB.Location = new System.Drawing.Point(13, 318);
            roundPanelLB.Margin = new System.Windows.Forms.Padding(3, 10, 3, 3);
            roundPanelLB.Name = "roundPanelLB";
            roundPanelLB.Padding = new System.Windows.Forms.Padding(10);
            roundPanelLB.RowCount = 4;
            roundPanelLB.RowStyles.Add(new System.Windows.Forms.RowStyle());
            roundPanelLB.RowStyles.Add(new System.Windows.Forms.RowStyle());
            roundPanelLB.RowStyles.Add(new System.Windows.Forms.RowStyle());
            roundPanelLB.RowStyles.Add(new System.Windows.Forms.RowStyle());
            roundPanelLB.RowStyles.Add(new System.Windows.Forms.RowStyle());
            roundPanelLB.Size = new System.Drawing.Size(619, 144);
            roundPanelLB.TabIndex = 1;
            // 
            // labelLoadBalancing
            // 
            labelLoadBalancing.Anchor = System.Windows.Forms.AnchorStyles.Left;
            labelLoadBalancing.AutoSize = true;
            roundPanelLB.SetColumnSpan(labelLoadBalancing, 2);
            labelLoadBalancing.Font = new System.Drawing.Font("Segoe UI Semibold", 12F, System.Drawing.FontStyle.Bold);
            labelLoadBalancing.ForeColor = System.Drawing.Color.FromArgb(31, 41, 55);
            labelLoadBalancing.Location = new System.Drawing.Point(43, 14);
            labelLoadBalancing.Name = "labelLoadBalancing";
            labelLoadBalancing.Size = new System.Drawing.Size(120, 21);
            labelLoadBalancing.TabIndex = 14;
            labelLoadBalancing.Text = "Load Balancing";
            // 
            // roundButton1
            // 
            roundButton1.BorderRadius = 10;
            roundButton1.BorderSize = 0;
            roundButton1.Cursor = System.Windows.Forms.Cursors.Arrow;
            roundButton1.FlatAppearance.BorderSize = 0;
            roundButton1.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            roundButton1.ForeColor = System.Drawing.Color.White;
            roundButton1.Image = Properties.Resources.balance;
            roundButton1.IsCompletelyRound = false;
            roundButton1.Location = new System.Drawing.Point(10, 10);
            roundButton1.Margin = new System.Windows.Forms.Padding(0);
            roundButton1.Name = "roundButton1";
            roundButton1.Size = new System.Drawing.Size(30, 30);
            roundButton1.SquareSide = Common.RoundButton.SquareSideOption.None;
            roundButton1.TabIndex = 13;
            roundButton1.TabStop = false;
            roundButton1.Theme = Common.RoundButton.ThemeType.MelvoVoOrange;
            roundButton1.UseVisualStyleBackColor = true;
            // 
            // checkBoxLB
            // 
            checkBoxLB.AutoSize = true;
            roundPanelLB.SetColumnSpan(checkBoxLB, 3);
            checkBoxLB.Font = new System.Drawing.Font("Segoe UI Semibold", 9.75F, System.Drawing.FontStyle.Bold);
            checkBoxLB.ForeColor = System.Drawing.Color.FromArgb(64, 64, 64);
            checkBoxLB.Location = new System.Drawing.Point(13, 43);
            checkBoxLB.Name = "checkBoxLB";
            checkBoxLB.Size = new System.Drawing.Size(145, 21);
            checkBoxLB.TabIndex = 0;
            checkBoxLB.Text = "Use Load-Balancing";
            checkBoxLB.UseVisualStyleBackColor = true;
            checkBoxLB.CheckedChanged += checkBoxLB_CheckedChanged;
            // 
            // labelLB
            // 
            labelLB.AutoSize = true;
            roundPanelLB.SetColumnSpan(labelLB, 3);
            labelLB.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            labelLB.ForeColor = System.Drawing.Color.FromArgb(64, 64, 64);
            labelLB.Location = new System.Drawing.Point(10, 67);
            labelLB.Margin = new System.Windows.Forms.Padding(0, 0, 3, 10);
            labelLB.Name = "labelLB";
            labelLB.Size = new System.Drawing.Size(579, 26);
            labelLB.TabIndex = 15;
            labelLB.Text = "Enable using the Gateway with Load-Balancing to connect to an Application Server of the farm. Prior using the feature, please read our documentation.";
            // 
            // textBoxLB
            // 
            textBoxLB.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            textBoxLB.Enabled = false;
            textBoxLB.Font = new System.Drawing.Font("Segoe UI Semibold", 9.75F, System.Drawing.FontStyle.Bold);
            textBoxLB.Location = new System.Drawing.Point(191, 106);
            textBoxLB.Margin = new System.Windows.Forms.Padding(3, 3, 10, 3);
            textBoxLB.Name = "textBoxLB";
            textBoxLB.Size = new System.Drawing.Size(60, 25);
            textBoxLB.TabIndex = 2;
            textBoxLB.TextChanged += textBoxLB_TextChanged;
            // 
            // labelPort
            // 
            labelPort.Anchor = System.Windows.Forms.AnchorStyles.Left;
            labelPort.AutoSize = true;
            roundPanelLB.SetColumnSpan(labelPort, 2);
            labelPort.Font = new System.Drawing.Font("Segoe UI Semibold", 9.75F, System.Drawing.FontStyle.Bold);
            labelPort.ForeColor = System.Drawing.Color.FromArgb(64, 64, 64);
            labelPort.Location = new System.Drawing.Point(10, 110);
            labelPort.Margin = new System.Windows.Forms.Padding(0, 0, 3, 0);
            labelPort.Name = "labelPort";
            labelPort.Size = new System.Drawing.Size(175, 17);
            labelPort.TabIndex = 1;
            labelPort.Text = "Gateway web port number:";
            // 
            // SecurityControl
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            Controls.Add(flowLayoutPanelSecurity);
            Name = "SecurityControl";
            Size = new System.Drawing.Size(645, 610);
            flowLayoutPanelSecurity.ResumeLayout(false);
            flowLayoutPanelSecurity.PerformLayout();
            roundPanel1.ResumeLayout(false);
            roundPanel1.PerformLayout();
            flowLayoutPanel2.ResumeLayout(false);
            flowLayoutPanel2.PerformLayout();
            flowLayoutPanel1.ResumeLayout(false);
            flowLayoutPanel1.PerformLayout();
            roundPanelLB.ResumeLayout(false);
            roundPanelLB.PerformLayout();
            ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanelSecurity;
        private Common.RoundPanel roundPanel1;
        private System.Windows.Forms.TextBox textBoxLockPC;
        private System.Windows.Forms.Label labelRDG;
        private System.Windows.Forms.CheckBox checkBoxRDG;
        private System.Windows.Forms.Label labelLockPC;
        private System.Windows.Forms.CheckBox checkBoxLockPC;
        private Common.RoundPanel roundPanelLB;
        private System.Windows.Forms.Label labelPort;
        private System.Windows.Forms.TextBox textBoxLB;
        private System.Windows.Forms.Label labelLoadBalancing;
        private Common.RoundButton roundButton1;
        private System.Windows.Forms.Label labelLB;
        private System.Windows.Forms.CheckBox checkBoxLB;
        private System.Windows.Forms.Label labelSecurity;
        private Common.RoundButton roundButtonSecurity;
        private System.Windows.Forms.Label labelLockSNumber;
        private System.Windows.Forms.CheckBox checkBoxLockSNumber;
        private System.Windows.Forms.TextBox textBoxLockSNumber;
        private System.Windows.Forms.Label labelTimeLimit;
        private System.Windows.Forms.CheckBox checkBoxTimeLimit;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel2;
        private System.Windows.Forms.TextBox textBoxTimeLimit;
        private System.Windows.Forms.Label labelDays;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
        private System.Windows.Forms.Label labelServerName;
        private System.Windows.Forms.TextBox textBoxServerName;
    }
}
