namespace ClientGenerator
{
    partial class ExpertControl
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ExpertControl));
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.roundPanel1 = new Common.RoundPanel();
            this.labelOptions = new System.Windows.Forms.Label();
            this.roundButtonSecurity = new Common.RoundButton();
            this.flowLayoutPanelOptions = new System.Windows.Forms.FlowLayoutPanel();
            this.labelConnectionSettings = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.labelDisplaySettings = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.labelLocalDrivesSettings = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.labelUniversalPrinterSettings = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.labelSecuritySettings = new System.Windows.Forms.Label();
            this.label8 = new System.Windows.Forms.Label();
            this.labelStartupProgram = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.roundPanel2 = new Common.RoundPanel();
            this.labelEdit = new System.Windows.Forms.Label();
            this.roundButton1 = new Common.RoundButton();
            this.textBoxParameters = new System.Windows.Forms.TextBox();
            this.roundButtonApply = new Common.RoundButton();
            this.roundPanelDisplay = new Common.RoundPanel();
            this.roundPanelFormat = new Common.RoundPanel();
            this.radioButtonFormat = new System.Windows.Forms.RadioButton();
            this.roundPanelRaw = new Common.RoundPanel();
            this.radioButtonRaw = new System.Windows.Forms.RadioButton();
            this.tableLayoutPanel1.SuspendLayout();
            this.roundPanel1.SuspendLayout();
            this.flowLayoutPanelOptions.SuspendLayout();
            this.roundPanel2.SuspendLayout();
            this.roundPanelDisplay.SuspendLayout();
            this.roundPanelFormat.SuspendLayout();
            this.roundPanelRaw.SuspendLayout();
            this.SuspendLayout();
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(253)))), ((int)(((byte)(251)))));
            this.tableLayoutPanel1.ColumnCount = 2;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel1.Controls.Add(this.roundPanel1, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.roundPanel2, 1, 0);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 1;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(645, 610);
            this.tableLayoutPanel1.TabIndex = 0;
            // 
            // roundPanel1
            // 
            this.roundPanel1.BackColor = System.Drawing.Color.White;
            this.roundPanel1.BorderRadius = 10;
            this.roundPanel1.BorderSize = 1;
            this.roundPanel1.ColumnCount = 2;
            this.roundPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.roundPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.roundPanel1.Controls.Add(this.labelOptions, 1, 0);
            this.roundPanel1.Controls.Add(this.roundButtonSecurity, 0, 0);
            this.roundPanel1.Controls.Add(this.flowLayoutPanelOptions, 0, 1);
            this.roundPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.roundPanel1.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(216)))), ((int)(((byte)(222)))), ((int)(((byte)(228)))));
            this.roundPanel1.Location = new System.Drawing.Point(5, 5);
            this.roundPanel1.Margin = new System.Windows.Forms.Padding(5);
            this.roundPanel1.Name = "roundPanel1";
            this.roundPanel1.Padding = new System.Windows.Forms.Padding(10, 10, 3, 10);
            this.roundPanel1.RowCount = 2;
            this.roundPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.roundPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.roundPanel1.Size = new System.Drawing.Size(312, 600);
            this.roundPanel1.TabIndex = 0;
            // 
            // labelOptions
            // 
            this.labelOptions.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.labelOptions.AutoSize = true;
            this.labelOptions.Font = new System.Drawing.Font("Segoe UI Semibold", 12F, System.Drawing.FontStyle.Bold);
            this.labelOptions.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(31)))), ((int)(((byte)(41)))), ((int)(((byte)(55)))));
            this.labelOptions.Location = new System.Drawing.Point(49, 17);
            this.labelOptions.Margin = new System.Windows.Forms.Padding(3);
            this.labelOptions.Name = "labelOptions";
            this.labelOptions.Size = new System.Drawing.Size(68, 21);
            this.labelOptions.TabIndex = 16;
            this.labelOptions.Text = "Options";
            // 
            // roundButtonSecurity
            // 
            this.roundButtonSecurity.BorderRadius = 10;
            this.roundButtonSecurity.BorderSize = 0;
            this.roundButtonSecurity.Cursor = System.Windows.Forms.Cursors.Arrow;
            this.roundButtonSecurity.FlatAppearance.BorderSize = 0;
            this.roundButtonSecurity.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.roundButtonSecurity.ForeColor = System.Drawing.Color.White;
            this.roundButtonSecurity.Image = global::ClientGenerator.Properties.Resources.search;
            this.roundButtonSecurity.IsCompletelyRound = false;
            this.roundButtonSecurity.Location = new System.Drawing.Point(13, 13);
            this.roundButtonSecurity.Name = "roundButtonSecurity";
            this.roundButtonSecurity.Size = new System.Drawing.Size(30, 30);
            this.roundButtonSecurity.SquareSide = Common.RoundButton.SquareSideOption.None;
            this.roundButtonSecurity.TabIndex = 15;
            this.roundButtonSecurity.TabStop = false;
            this.roundButtonSecurity.Theme = Common.RoundButton.ThemeType.MelvoVoOrange;
            this.roundButtonSecurity.UseVisualStyleBackColor = true;
            // 
            // flowLayoutPanelOptions
            // 
            this.flowLayoutPanelOptions.AutoScroll = true;
            this.roundPanel1.SetColumnSpan(this.flowLayoutPanelOptions, 2);
            this.flowLayoutPanelOptions.Controls.Add(this.labelConnectionSettings);
            this.flowLayoutPanelOptions.Controls.Add(this.label1);
            this.flowLayoutPanelOptions.Controls.Add(this.labelDisplaySettings);
            this.flowLayoutPanelOptions.Controls.Add(this.label2);
            this.flowLayoutPanelOptions.Controls.Add(this.labelLocalDrivesSettings);
            this.flowLayoutPanelOptions.Controls.Add(this.label4);
            this.flowLayoutPanelOptions.Controls.Add(this.labelUniversalPrinterSettings);
            this.flowLayoutPanelOptions.Controls.Add(this.label6);
            this.flowLayoutPanelOptions.Controls.Add(this.labelSecuritySettings);
            this.flowLayoutPanelOptions.Controls.Add(this.label8);
            this.flowLayoutPanelOptions.Controls.Add(this.labelStartupProgram);
            this.flowLayoutPanelOptions.Controls.Add(this.label3);
            this.flowLayoutPanelOptions.Dock = System.Windows.Forms.DockStyle.Fill;
            this.flowLayoutPanelOptions.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this.flowLayoutPanelOptions.Location = new System.Drawing.Point(10, 46);
            this.flowLayoutPanelOptions.Margin = new System.Windows.Forms.Padding(0);
            this.flowLayoutPanelOptions.Name = "flowLayoutPanelOptions";
            this.flowLayoutPanelOptions.Size = new System.Drawing.Size(299, 544);
            this.flowLayoutPanelOptions.TabIndex = 17;
            this.flowLayoutPanelOptions.WrapContents = false;
            this.flowLayoutPanelOptions.Paint += new System.Windows.Forms.PaintEventHandler(this.flowLayoutPanelOptions_Paint);
            // 
            // labelConnectionSettings
            // 
            this.labelConnectionSettings.AutoSize = true;
            this.labelConnectionSettings.Font = new System.Drawing.Font("Segoe UI Semibold", 9.75F, System.Drawing.FontStyle.Bold);
            this.labelConnectionSettings.ForeColor = System.Drawing.Color.Black;
            this.labelConnectionSettings.Location = new System.Drawing.Point(3, 0);
            this.labelConnectionSettings.Name = "labelConnectionSettings";
            this.labelConnectionSettings.Size = new System.Drawing.Size(129, 17);
            this.labelConnectionSettings.TabIndex = 0;
            this.labelConnectionSettings.Text = "Connection settings";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
            this.label1.Location = new System.Drawing.Point(0, 17);
            this.label1.Margin = new System.Windows.Forms.Padding(0, 0, 3, 10);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(161, 65);
            this.label1.TabIndex = 1;
            this.label1.Text = "-user: user logon\r\n-psw: user password\r\n-server: server IP adress\r\n-port: RDP port number (3389)\r\n-domain: Domain name";
            // 
            // labelDisplaySettings
            // 
            this.labelDisplaySettings.AutoSize = true;
            this.labelDisplaySettings.Font = new System.Drawing.Font("Segoe UI Semibold", 9.75F, System.Drawing.FontStyle.Bold);
            this.labelDisplaySettings.ForeColor = System.Drawing.Color.Black;
            this.labelDisplaySettings.Location = new System.Drawing.Point(3, 92);
            this.labelDisplaySettings.Name = "labelDisplaySettings";
            this.labelDisplaySettings.Size = new System.Drawing.Size(103, 17);
            this.labelDisplaySettings.TabIndex = 2;
            this.labelDisplaySettings.Text = "Display settings";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label2.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
            this.label2.Location = new System.Drawing.Point(0, 109);
            this.label2.Margin = new System.Windows.Forms.Padding(0, 0, 3, 10);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(278, 130);
            this.label2.TabIndex = 3;
            this.label2.Text = resources.GetString("label2.Text");
            // 
            // labelLocalDrivesSettings
            // 
            this.labelLocalDrivesSettings.AutoSize = true;
            this.labelLocalDrivesSettings.Font = new System.Drawing.Font("Segoe UI Semibold", 9.75F, System.Drawing.FontStyle.Bold);
            this.labelLocalDrivesSettings.ForeColor = System.Drawing.Color.Black;
            this.labelLocalDrivesSettings.Location = new System.Drawing.Point(3, 249);
            this.labelLocalDrivesSettings.Name = "labelLocalDrivesSettings";
            this.labelLocalDrivesSettings.Size = new System.Drawing.Size(130, 17);
            this.labelLocalDrivesSettings.TabIndex = 4;
            this.labelLocalDrivesSettings.Text = "Local drives settings";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label4.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
            this.label4.Location = new System.Drawing.Point(0, 266);
            this.label4.Margin = new System.Windows.Forms.Padding(0, 0, 3, 10);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(288, 104);
            this.label4.TabIndex = 5;
            this.label4.Text = resources.GetString("label4.Text");
            // 
            // labelUniversalPrinterSettings
            // 
            this.labelUniversalPrinterSettings.AutoSize = true;
            this.labelUniversalPrinterSettings.Font = new System.Drawing.Font("Segoe UI Semibold", 9.75F, System.Drawing.FontStyle.Bold);
            this.labelUniversalPrinterSettings.ForeColor = System.Drawing.Color.Black;
            this.labelUniversalPrinterSettings.Location = new System.Drawing.Point(3, 380);
            this.labelUniversalPrinterSettings.Name = "labelUniversalPrinterSettings";
            this.labelUniversalPrinterSettings.Size = new System.Drawing.Size(160, 17);
            this.labelUniversalPrinterSettings.TabIndex = 6;
            this.labelUniversalPrinterSettings.Text = "Universal Printer settings";
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label6.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
            this.label6.Location = new System.Drawing.Point(0, 397);
            this.label6.Margin = new System.Windows.Forms.Padding(0, 0, 3, 10);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(293, 78);
            this.label6.TabIndex = 7;
            this.label6.Text = resources.GetString("label6.Text");
            // 
            // labelSecuritySettings
            // 
            this.labelSecuritySettings.AutoSize = true;
            this.labelSecuritySettings.Font = new System.Drawing.Font("Segoe UI Semibold", 9.75F, System.Drawing.FontStyle.Bold);
            this.labelSecuritySettings.ForeColor = System.Drawing.Color.Black;
            this.labelSecuritySettings.Location = new System.Drawing.Point(3, 485);
            this.labelSecuritySettings.Name = "labelSecuritySettings";
            this.labelSecuritySettings.Size = new System.Drawing.Size(108, 17);
            this.labelSecuritySettings.TabIndex = 8;
            this.labelSecuritySettings.Text = "Security settings";
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label8.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
            this.label8.Location = new System.Drawing.Point(0, 502);
            this.label8.Margin = new System.Windows.Forms.Padding(0, 0, 3, 10);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(277, 52);
            this.label8.TabIndex = 9;
            this.label8.Text = "-lock: lock the program on the workstation name\r\n-serial: lock the program on the device serial number\r\n-gatewayhostname: RD Gateway hostname\r\n-gatewayusagemethod: RD Gateway usage method";
            // 
            // labelStartupProgram
            // 
            this.labelStartupProgram.AutoSize = true;
            this.labelStartupProgram.Font = new System.Drawing.Font("Segoe UI Semibold", 9.75F, System.Drawing.FontStyle.Bold);
            this.labelStartupProgram.ForeColor = System.Drawing.Color.Black;
            this.labelStartupProgram.Location = new System.Drawing.Point(3, 564);
            this.labelStartupProgram.Name = "labelStartupProgram";
            this.labelStartupProgram.Size = new System.Drawing.Size(110, 17);
            this.labelStartupProgram.TabIndex = 10;
            this.labelStartupProgram.Text = "Startup Program";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label3.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
            this.label3.Location = new System.Drawing.Point(0, 581);
            this.label3.Margin = new System.Windows.Forms.Padding(0, 0, 3, 10);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(278, 91);
            this.label3.TabIndex = 11;
            this.label3.Text = resources.GetString("label3.Text");
            // 
            // roundPanel2
            // 
            this.roundPanel2.BackColor = System.Drawing.Color.White;
            this.roundPanel2.BorderRadius = 10;
            this.roundPanel2.BorderSize = 1;
            this.roundPanel2.ColumnCount = 2;
            this.roundPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.roundPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.roundPanel2.Controls.Add(this.labelEdit, 1, 0);
            this.roundPanel2.Controls.Add(this.roundButton1, 0, 0);
            this.roundPanel2.Controls.Add(this.textBoxParameters, 0, 2);
            this.roundPanel2.Controls.Add(this.roundButtonApply, 1, 3);
            this.roundPanel2.Controls.Add(this.roundPanelDisplay, 1, 1);
            this.roundPanel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.roundPanel2.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(216)))), ((int)(((byte)(222)))), ((int)(((byte)(228)))));
            this.roundPanel2.Location = new System.Drawing.Point(327, 5);
            this.roundPanel2.Margin = new System.Windows.Forms.Padding(5);
            this.roundPanel2.Name = "roundPanel2";
            this.roundPanel2.Padding = new System.Windows.Forms.Padding(10);
            this.roundPanel2.RowCount = 4;
            this.roundPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.roundPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.roundPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.roundPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.roundPanel2.Size = new System.Drawing.Size(313, 600);
            this.roundPanel2.TabIndex = 1;
            // 
            // labelEdit
            // 
            this.labelEdit.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.labelEdit.AutoSize = true;
            this.labelEdit.Font = new System.Drawing.Font("Segoe UI Semibold", 12F, System.Drawing.FontStyle.Bold);
            this.labelEdit.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(31)))), ((int)(((byte)(41)))), ((int)(((byte)(55)))));
            this.labelEdit.Location = new System.Drawing.Point(49, 17);
            this.labelEdit.Margin = new System.Windows.Forms.Padding(3);
            this.labelEdit.Name = "labelEdit";
            this.labelEdit.Size = new System.Drawing.Size(124, 21);
            this.labelEdit.TabIndex = 16;
            this.labelEdit.Text = "Edit Parameters";
            // 
            // roundButton1
            // 
            this.roundButton1.BorderRadius = 10;
            this.roundButton1.BorderSize = 0;
            this.roundButton1.Cursor = System.Windows.Forms.Cursors.Arrow;
            this.roundButton1.FlatAppearance.BorderSize = 0;
            this.roundButton1.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.roundButton1.ForeColor = System.Drawing.Color.White;
            this.roundButton1.Image = global::ClientGenerator.Properties.Resources.edit;
            this.roundButton1.IsCompletelyRound = false;
            this.roundButton1.Location = new System.Drawing.Point(13, 13);
            this.roundButton1.Name = "roundButton1";
            this.roundButton1.Size = new System.Drawing.Size(30, 30);
            this.roundButton1.SquareSide = Common.RoundButton.SquareSideOption.None;
            this.roundButton1.TabIndex = 15;
            this.roundButton1.TabStop = false;
            this.roundButton1.Theme = Common.RoundButton.ThemeType.MelvoVoOrange;
            this.roundButton1.UseVisualStyleBackColor = true;
            // 
            // textBoxParameters
            // 
            this.textBoxParameters.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.roundPanel2.SetColumnSpan(this.textBoxParameters, 2);
            this.textBoxParameters.Dock = System.Windows.Forms.DockStyle.Fill;
            this.textBoxParameters.Font = new System.Drawing.Font("Segoe UI", 8.25F);
            this.textBoxParameters.Location = new System.Drawing.Point(10, 86);
            this.textBoxParameters.Margin = new System.Windows.Forms.Padding(0, 3, 0, 0);
            this.textBoxParameters.Multiline = true;
            this.textBoxParameters.Name = "textBoxParameters";
            this.textBoxParameters.Size = new System.Drawing.Size(293, 463);
            this.textBoxParameters.TabIndex = 17;
            this.textBoxParameters.KeyDown += new System.Windows.Forms.KeyEventHandler(this.textBoxParameters_KeyDown);
            // 
            // roundButtonApply
            // 
            this.roundButtonApply.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.roundButtonApply.AutoSize = true;
            this.roundButtonApply.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.roundButtonApply.BackColor = System.Drawing.Color.Transparent;
            this.roundButtonApply.BorderRadius = 10;
            this.roundButtonApply.BorderSize = 0;
            this.roundButtonApply.Cursor = System.Windows.Forms.Cursors.Hand;
            this.roundButtonApply.FlatAppearance.BorderSize = 0;
            this.roundButtonApply.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.roundButtonApply.Font = new System.Drawing.Font("Segoe UI Semibold", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.roundButtonApply.ForeColor = System.Drawing.Color.White;
            this.roundButtonApply.IsCompletelyRound = false;
            this.roundButtonApply.Location = new System.Drawing.Point(220, 559);
            this.roundButtonApply.Margin = new System.Windows.Forms.Padding(0, 10, 0, 0);
            this.roundButtonApply.Name = "roundButtonApply";
            this.roundButtonApply.Padding = new System.Windows.Forms.Padding(10, 0, 10, 0);
            this.roundButtonApply.Size = new System.Drawing.Size(83, 31);
            this.roundButtonApply.SquareSide = Common.RoundButton.SquareSideOption.None;
            this.roundButtonApply.TabIndex = 18;
            this.roundButtonApply.Text = "Apply";
            this.roundButtonApply.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.roundButtonApply.Theme = Common.RoundButton.ThemeType.MelvoVoBlue;
            this.roundButtonApply.UseVisualStyleBackColor = false;
            this.roundButtonApply.Click += new System.EventHandler(this.roundButtonApply_Click);
            // 
            // roundPanelDisplay
            // 
            this.roundPanelDisplay.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.roundPanelDisplay.AutoSize = true;
            this.roundPanelDisplay.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.roundPanelDisplay.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(31)))), ((int)(((byte)(41)))), ((int)(((byte)(55)))));
            this.roundPanelDisplay.BorderRadius = 10;
            this.roundPanelDisplay.BorderSize = 1;
            this.roundPanelDisplay.ColumnCount = 2;
            this.roundPanelDisplay.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.roundPanelDisplay.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.roundPanelDisplay.Controls.Add(this.roundPanelFormat, 1, 0);
            this.roundPanelDisplay.Controls.Add(this.roundPanelRaw, 0, 0);
            this.roundPanelDisplay.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(31)))), ((int)(((byte)(41)))), ((int)(((byte)(55)))));
            this.roundPanelDisplay.Location = new System.Drawing.Point(184, 49);
            this.roundPanelDisplay.Name = "roundPanelDisplay";
            this.roundPanelDisplay.Padding = new System.Windows.Forms.Padding(3);
            this.roundPanelDisplay.RowCount = 1;
            this.roundPanelDisplay.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.roundPanelDisplay.Size = new System.Drawing.Size(116, 31);
            this.roundPanelDisplay.TabIndex = 19;
            // 
            // roundPanelFormat
            // 
            this.roundPanelFormat.AutoSize = true;
            this.roundPanelFormat.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.roundPanelFormat.BackColor = System.Drawing.Color.Transparent;
            this.roundPanelFormat.BorderRadius = 10;
            this.roundPanelFormat.BorderSize = 1;
            this.roundPanelFormat.ColumnCount = 1;
            this.roundPanelFormat.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.roundPanelFormat.Controls.Add(this.radioButtonFormat, 0, 0);
            this.roundPanelFormat.Dock = System.Windows.Forms.DockStyle.Top;
            this.roundPanelFormat.ForeColor = System.Drawing.Color.Transparent;
            this.roundPanelFormat.Location = new System.Drawing.Point(58, 3);
            this.roundPanelFormat.Margin = new System.Windows.Forms.Padding(0);
            this.roundPanelFormat.Name = "roundPanelFormat";
            this.roundPanelFormat.RowCount = 1;
            this.roundPanelFormat.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.roundPanelFormat.Size = new System.Drawing.Size(55, 25);
            this.roundPanelFormat.TabIndex = 1;
            // 
            // radioButtonFormat
            // 
            this.radioButtonFormat.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.radioButtonFormat.Appearance = System.Windows.Forms.Appearance.Button;
            this.radioButtonFormat.AutoSize = true;
            this.radioButtonFormat.Cursor = System.Windows.Forms.Cursors.Hand;
            this.radioButtonFormat.FlatAppearance.BorderSize = 0;
            this.radioButtonFormat.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Transparent;
            this.radioButtonFormat.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Transparent;
            this.radioButtonFormat.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.radioButtonFormat.Font = new System.Drawing.Font("Segoe UI Semibold", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.radioButtonFormat.ForeColor = System.Drawing.Color.White;
            this.radioButtonFormat.Location = new System.Drawing.Point(0, 0);
            this.radioButtonFormat.Margin = new System.Windows.Forms.Padding(0);
            this.radioButtonFormat.Name = "radioButtonFormat";
            this.radioButtonFormat.Size = new System.Drawing.Size(55, 25);
            this.radioButtonFormat.TabIndex = 1;
            this.radioButtonFormat.TabStop = true;
            this.radioButtonFormat.Text = "Format";
            this.radioButtonFormat.UseVisualStyleBackColor = true;
            this.radioButtonFormat.CheckedChanged += new System.EventHandler(this.radioButtonFormat_CheckedChanged);
            // 
            // roundPanelRaw
            // 
            this.roundPanelRaw.AutoSize = true;
            this.roundPanelRaw.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.roundPanelRaw.BackColor = System.Drawing.Color.White;
            this.roundPanelRaw.BorderRadius = 10;
            this.roundPanelRaw.BorderSize = 1;
            this.roundPanelRaw.ColumnCount = 1;
            this.roundPanelRaw.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.roundPanelRaw.Controls.Add(this.radioButtonRaw, 0, 0);
            this.roundPanelRaw.Dock = System.Windows.Forms.DockStyle.Top;
            this.roundPanelRaw.ForeColor = System.Drawing.Color.Transparent;
            this.roundPanelRaw.Location = new System.Drawing.Point(3, 3);
            this.roundPanelRaw.Margin = new System.Windows.Forms.Padding(0);
            this.roundPanelRaw.Name = "roundPanelRaw";
            this.roundPanelRaw.RowCount = 1;
            this.roundPanelRaw.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.roundPanelRaw.Size = new System.Drawing.Size(55, 25);
            this.roundPanelRaw.TabIndex = 0;
            // 
            // radioButtonRaw
            // 
            this.radioButtonRaw.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.radioButtonRaw.Appearance = System.Windows.Forms.Appearance.Button;
            this.radioButtonRaw.AutoSize = true;
            this.radioButtonRaw.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(31)))), ((int)(((byte)(41)))), ((int)(((byte)(55)))));
            this.radioButtonRaw.Cursor = System.Windows.Forms.Cursors.Hand;
            this.radioButtonRaw.FlatAppearance.BorderSize = 0;
            this.radioButtonRaw.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Transparent;
            this.radioButtonRaw.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Transparent;
            this.radioButtonRaw.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.radioButtonRaw.Font = new System.Drawing.Font("Segoe UI Semibold", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.radioButtonRaw.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(31)))), ((int)(((byte)(41)))), ((int)(((byte)(55)))));
            this.radioButtonRaw.Location = new System.Drawing.Point(8, 0);
            this.radioButtonRaw.Margin = new System.Windows.Forms.Padding(0);
            this.radioButtonRaw.Name = "radioButtonRaw";
            this.radioButtonRaw.Size = new System.Drawing.Size(39, 25);
            this.radioButtonRaw.TabIndex = 0;
            this.radioButtonRaw.Text = "Raw";
            this.radioButtonRaw.UseVisualStyleBackColor = false;
            this.radioButtonRaw.CheckedChanged += new System.EventHandler(this.radioButtonRaw_CheckedChanged);
            // 
            // ExpertControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tableLayoutPanel1);
            this.Name = "ExpertControl";
            this.Size = new System.Drawing.Size(645, 610);
            this.SizeChanged += new System.EventHandler(this.ExpertControl_SizeChanged);
            this.VisibleChanged += new System.EventHandler(this.ExpertControl_VisibleChanged);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.roundPanel1.ResumeLayout(false);
            this.roundPanel1.PerformLayout();
            this.flowLayoutPanelOptions.ResumeLayout(false);
            this.flowLayoutPanelOptions.PerformLayout();
            this.roundPanel2.ResumeLayout(false);
            this.roundPanel2.PerformLayout();
            this.roundPanelDisplay.ResumeLayout(false);
            this.roundPanelDisplay.PerformLayout();
            this.roundPanelFormat.ResumeLayout(false);
            this.roundPanelFormat.PerformLayout();
            this.roundPanelRaw.ResumeLayout(false);
            this.roundPanelRaw.PerformLayout();
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private Common.RoundPanel roundPanel1;
        private Common.RoundPanel roundPanel2;
        private System.Windows.Forms.Label labelOptions;
        private Common.RoundButton roundButtonSecurity;
        private System.Windows.Forms.Label labelEdit;
        private Common.RoundButton roundButton1;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanelOptions;
        private System.Windows.Forms.Label labelConnectionSettings;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label labelDisplaySettings;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label labelLocalDrivesSettings;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label labelUniversalPrinterSettings;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.TextBox textBoxParameters;
        internal Common.RoundButton roundButtonApply;
        private System.Windows.Forms.Label labelSecuritySettings;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.Label labelStartupProgram;
        private System.Windows.Forms.Label label3;
        private Common.RoundPanel roundPanelDisplay;
        private Common.RoundPanel roundPanelFormat;
        private Common.RoundPanel roundPanelRaw;
        private System.Windows.Forms.RadioButton radioButtonRaw;
        private System.Windows.Forms.RadioButton radioButtonFormat;
    }
}
