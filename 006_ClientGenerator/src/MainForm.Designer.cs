namespace ClientGenerator
{
    partial class MainForm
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
            this.panelMenu = new System.Windows.Forms.Panel();
            this.buttonPrinters = new System.Windows.Forms.Button();
            this.buttonSecurity = new System.Windows.Forms.Button();
            this.buttonExpert = new System.Windows.Forms.Button();
            this.roundButtonOpen = new Common.RoundButton();
            this.roundButtonSave = new Common.RoundButton();
            this.panelPages = new System.Windows.Forms.Panel();
            this.openFileDialog = new System.Windows.Forms.OpenFileDialog();
            this.saveFileDialog = new System.Windows.Forms.SaveFileDialog();
            this.panelMenu.SuspendLayout();
            this.SuspendLayout();
            // 
            // panelMenu
            // 
            this.panelMenu.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(31)))), ((int)(((byte)(41)))), ((int)(((byte)(55)))));
            this.panelMenu.Controls.Add(this.buttonPrinters);
            this.panelMenu.Controls.Add(this.buttonSecurity);
            this.panelMenu.Controls.Add(this.buttonExpert);
            this.panelMenu.Controls.Add(this.roundButtonOpen);
            this.panelMenu.Controls.Add(this.roundButtonSave);
            this.panelMenu.Dock = System.Windows.Forms.DockStyle.Left;
            this.panelMenu.Location = new System.Drawing.Point(0, 0);
            this.panelMenu.Name = "panelMenu";
            this.panelMenu.Size = new System.Drawing.Size(200, 610);
            this.panelMenu.TabIndex = 0;
            // 
            // buttonPrinters
            // 
            this.buttonPrinters.Cursor = System.Windows.Forms.Cursors.Hand;
            this.buttonPrinters.FlatAppearance.BorderSize = 0;
            this.buttonPrinters.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.buttonPrinters.Font = new System.Drawing.Font("Segoe UI Semibold", 9.75F, System.Drawing.FontStyle.Bold);
            this.buttonPrinters.ForeColor = System.Drawing.Color.White;
            this.buttonPrinters.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.buttonPrinters.Location = new System.Drawing.Point(0, 20);
            this.buttonPrinters.Name = "buttonPrinters";
            this.buttonPrinters.Padding = new System.Windows.Forms.Padding(15, 0, 0, 0);
            this.buttonPrinters.Size = new System.Drawing.Size(200, 45);
            this.buttonPrinters.TabIndex = 0;
            this.buttonPrinters.Text = "Printers && drives";
            this.buttonPrinters.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.buttonPrinters.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.buttonPrinters.UseVisualStyleBackColor = false;
            this.buttonPrinters.Click += new System.EventHandler(this.buttonPrinters_Click);
            // 
            // buttonSecurity
            // 
            this.buttonSecurity.Cursor = System.Windows.Forms.Cursors.Hand;
            this.buttonSecurity.FlatAppearance.BorderSize = 0;
            this.buttonSecurity.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.buttonSecurity.Font = new System.Drawing.Font("Segoe UI Semibold", 9.75F, System.Drawing.FontStyle.Bold);
            this.buttonSecurity.ForeColor = System.Drawing.Color.White;
            this.buttonSecurity.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.buttonSecurity.Location = new System.Drawing.Point(0, 65);
            this.buttonSecurity.Name = "buttonSecurity";
            this.buttonSecurity.Padding = new System.Windows.Forms.Padding(15, 0, 0, 0);
            this.buttonSecurity.Size = new System.Drawing.Size(200, 45);
            this.buttonSecurity.TabIndex = 1;
            this.buttonSecurity.Text = "Security";
            this.buttonSecurity.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.buttonSecurity.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.buttonSecurity.UseVisualStyleBackColor = false;
            this.buttonSecurity.Click += new System.EventHandler(this.buttonSecurity_Click);
            // 
            // buttonExpert
            // 
            this.buttonExpert.Cursor = System.Windows.Forms.Cursors.Hand;
            this.buttonExpert.FlatAppearance.BorderSize = 0;
            this.buttonExpert.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.buttonExpert.Font = new System.Drawing.Font("Segoe UI Semibold", 9.75F, System.Drawing.FontStyle.Bold);
            this.buttonExpert.ForeColor = System.Drawing.Color.White;
            this.buttonExpert.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.buttonExpert.Location = new System.Drawing.Point(0, 110);
            this.buttonExpert.Name = "buttonExpert";
            this.buttonExpert.Padding = new System.Windows.Forms.Padding(15, 0, 0, 0);
            this.buttonExpert.Size = new System.Drawing.Size(200, 45);
            this.buttonExpert.TabIndex = 2;
            this.buttonExpert.Text = "Expert";
            this.buttonExpert.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.buttonExpert.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.buttonExpert.UseVisualStyleBackColor = false;
            this.buttonExpert.Click += new System.EventHandler(this.buttonExpert_Click);
            // 
            // roundButtonOpen
            // 
            this.roundButtonOpen.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.roundButtonOpen.BorderRadius = 10;
            this.roundButtonOpen.BorderSize = 0;
            this.roundButtonOpen.Cursor = System.Windows.Forms.Cursors.Hand;
            this.roundButtonOpen.FlatAppearance.BorderSize = 0;
            this.roundButtonOpen.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.roundButtonOpen.Font = new System.Drawing.Font("Segoe UI Semibold", 12F, System.Drawing.FontStyle.Bold);
            this.roundButtonOpen.ForeColor = System.Drawing.Color.White;
            this.roundButtonOpen.Image = global::ClientGenerator.Properties.Resources.load;
            this.roundButtonOpen.Location = new System.Drawing.Point(20, 510);
            this.roundButtonOpen.Name = "roundButtonOpen";
            this.roundButtonOpen.Size = new System.Drawing.Size(160, 35);
            this.roundButtonOpen.TabIndex = 3;
            this.roundButtonOpen.Text = "Open";
            this.roundButtonOpen.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.roundButtonOpen.Theme = Common.RoundButton.ThemeType.MelvoVoBlue;
            this.roundButtonOpen.UseVisualStyleBackColor = false;
            this.roundButtonOpen.Click += new System.EventHandler(this.roundButtonOpen_Click);
            // 
            // roundButtonSave
            // 
            this.roundButtonSave.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.roundButtonSave.BorderRadius = 10;
            this.roundButtonSave.BorderSize = 0;
            this.roundButtonSave.Cursor = System.Windows.Forms.Cursors.Hand;
            this.roundButtonSave.FlatAppearance.BorderSize = 0;
            this.roundButtonSave.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.roundButtonSave.Font = new System.Drawing.Font("Segoe UI Semibold", 12F, System.Drawing.FontStyle.Bold);
            this.roundButtonSave.ForeColor = System.Drawing.Color.White;
            this.roundButtonSave.Image = global::ClientGenerator.Properties.Resources.disk;
            this.roundButtonSave.Location = new System.Drawing.Point(20, 555);
            this.roundButtonSave.Name = "roundButtonSave";
            this.roundButtonSave.Size = new System.Drawing.Size(160, 35);
            this.roundButtonSave.TabIndex = 4;
            this.roundButtonSave.Text = "Save";
            this.roundButtonSave.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.roundButtonSave.Theme = Common.RoundButton.ThemeType.MelvoVoOrange;
            this.roundButtonSave.UseVisualStyleBackColor = false;
            this.roundButtonSave.Click += new System.EventHandler(this.roundButtonSave_Click);
            // 
            // panelPages
            // 
            this.panelPages.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelPages.Location = new System.Drawing.Point(200, 0);
            this.panelPages.Name = "panelPages";
            this.panelPages.Size = new System.Drawing.Size(645, 610);
            this.panelPages.TabIndex = 1;
            // 
            // openFileDialog
            // 
            this.openFileDialog.Filter = "Connection client (*.connect)|*.connect";
            // 
            // saveFileDialog
            // 
            this.saveFileDialog.DefaultExt = "connect";
            this.saveFileDialog.Filter = "Connection client (*.connect)|*.connect";
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(253)))), ((int)(((byte)(251)))));
            this.ClientSize = new System.Drawing.Size(845, 610);
            this.Controls.Add(this.panelPages);
            this.Controls.Add(this.panelMenu);
            this.MinimumSize = new System.Drawing.Size(861, 649);
            this.Name = "MainForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.panelMenu.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.Panel panelMenu;
        private System.Windows.Forms.Button buttonPrinters;
        private System.Windows.Forms.Button buttonSecurity;
        private System.Windows.Forms.Button buttonExpert;
        private Common.RoundButton roundButtonOpen;
        private Common.RoundButton roundButtonSave;
        private System.Windows.Forms.Panel panelPages;
        private System.Windows.Forms.OpenFileDialog openFileDialog;
        private System.Windows.Forms.SaveFileDialog saveFileDialog;
    }
}
