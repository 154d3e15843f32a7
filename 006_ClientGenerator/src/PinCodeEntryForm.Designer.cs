namespace ClientGenerator
{
    partial class PinCodeEntryForm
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
            this.labelPinCode = new System.Windows.Forms.Label();
            this.textBoxPinCode = new System.Windows.Forms.TextBox();
            this.roundButtonOK = new Common.RoundButton();
            this.roundButtonCancel = new Common.RoundButton();
            this.SuspendLayout();
            // 
            // labelPinCode
            // 
            this.labelPinCode.AutoSize = true;
            this.labelPinCode.Font = new System.Drawing.Font("Segoe UI Semibold", 9.75F, System.Drawing.FontStyle.Bold);
            this.labelPinCode.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(31)))), ((int)(((byte)(41)))), ((int)(((byte)(55)))));
            this.labelPinCode.Location = new System.Drawing.Point(12, 15);
            this.labelPinCode.Name = "labelPinCode";
            this.labelPinCode.TabIndex = 0;
            this.labelPinCode.Text = "Administrator PIN code:";
            // 
            // textBoxPinCode
            // 
            this.textBoxPinCode.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.textBoxPinCode.Font = new System.Drawing.Font("Segoe UI", 9.75F);
            this.textBoxPinCode.Location = new System.Drawing.Point(15, 42);
            this.textBoxPinCode.Name = "textBoxPinCode";
            this.textBoxPinCode.Size = new System.Drawing.Size(290, 25);
            this.textBoxPinCode.TabIndex = 1;
            this.textBoxPinCode.UseSystemPasswordChar = true;
            // 
            // roundButtonOK
            // 
            this.roundButtonOK.BorderRadius = 10;
            this.roundButtonOK.BorderSize = 0;
            this.roundButtonOK.Cursor = System.Windows.Forms.Cursors.Hand;
            this.roundButtonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.roundButtonOK.FlatAppearance.BorderSize = 0;
            this.roundButtonOK.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.roundButtonOK.Font = new System.Drawing.Font("Segoe UI Semibold", 9.75F, System.Drawing.FontStyle.Bold);
            this.roundButtonOK.ForeColor = System.Drawing.Color.White;
            this.roundButtonOK.Location = new System.Drawing.Point(140, 82);
            this.roundButtonOK.Name = "roundButtonOK";
            this.roundButtonOK.Size = new System.Drawing.Size(80, 31);
            this.roundButtonOK.TabIndex = 2;
            this.roundButtonOK.Text = "OK";
            this.roundButtonOK.Theme = Common.RoundButton.ThemeType.MelvoVoBlue;
            this.roundButtonOK.UseVisualStyleBackColor = false;
            // 
            // roundButtonCancel
            // 
            this.roundButtonCancel.BorderRadius = 10;
            this.roundButtonCancel.BorderSize = 0;
            this.roundButtonCancel.Cursor = System.Windows.Forms.Cursors.Hand;
            this.roundButtonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.roundButtonCancel.FlatAppearance.BorderSize = 0;
            this.roundButtonCancel.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.roundButtonCancel.Font = new System.Drawing.Font("Segoe UI Semibold", 9.75F, System.Drawing.FontStyle.Bold);
            this.roundButtonCancel.ForeColor = System.Drawing.Color.White;
            this.roundButtonCancel.Location = new System.Drawing.Point(225, 82);
            this.roundButtonCancel.Name = "roundButtonCancel";
            this.roundButtonCancel.Size = new System.Drawing.Size(80, 31);
            this.roundButtonCancel.TabIndex = 3;
            this.roundButtonCancel.Text = "Cancel";
            this.roundButtonCancel.Theme = Common.RoundButton.ThemeType.Silver;
            this.roundButtonCancel.UseVisualStyleBackColor = false;
            // 
            // PinCodeEntryForm
            // 
            this.AcceptButton = this.roundButtonOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(253)))), ((int)(((byte)(251)))));
            this.CancelButton = this.roundButtonCancel;
            this.ClientSize = new System.Drawing.Size(320, 125);
            this.Controls.Add(this.labelPinCode);
            this.Controls.Add(this.textBoxPinCode);
            this.Controls.Add(this.roundButtonOK);
            this.Controls.Add(this.roundButtonCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "PinCodeEntryForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Label labelPinCode;
        private System.Windows.Forms.TextBox textBoxPinCode;
        private Common.RoundButton roundButtonOK;
        private Common.RoundButton roundButtonCancel;
    }
}
