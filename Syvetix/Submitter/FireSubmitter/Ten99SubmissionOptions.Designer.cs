namespace Syvetix.Submitter.FireSubmitter
{
    partial class Ten99SubmissionOptions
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Ten99SubmissionOptions));
            this.rbAutoSubmit = new System.Windows.Forms.RadioButton();
            this.rbManualSubmit = new System.Windows.Forms.RadioButton();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.llTCCLabel = new System.Windows.Forms.LinkLabel();
            this.txtTCC = new System.Windows.Forms.TextBox();
            this.lblTCCError = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // rbAutoSubmit
            // 
            this.rbAutoSubmit.AutoSize = true;
            this.rbAutoSubmit.Checked = true;
            this.rbAutoSubmit.Location = new System.Drawing.Point(28, 16);
            this.rbAutoSubmit.Name = "rbAutoSubmit";
            this.rbAutoSubmit.Size = new System.Drawing.Size(151, 17);
            this.rbAutoSubmit.TabIndex = 0;
            this.rbAutoSubmit.TabStop = true;
            this.rbAutoSubmit.Text = "E-File Return Automatically";
            this.rbAutoSubmit.UseVisualStyleBackColor = true;
            this.rbAutoSubmit.CheckedChanged += new System.EventHandler(this.rbAutoSubmit_CheckedChanged);
            // 
            // rbManualSubmit
            // 
            this.rbManualSubmit.AutoSize = true;
            this.rbManualSubmit.Location = new System.Drawing.Point(28, 108);
            this.rbManualSubmit.Name = "rbManualSubmit";
            this.rbManualSubmit.Size = new System.Drawing.Size(121, 17);
            this.rbManualSubmit.TabIndex = 1;
            this.rbManualSubmit.Text = "Manually File Return";
            this.rbManualSubmit.UseVisualStyleBackColor = true;
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(51, 46);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(402, 50);
            this.label1.TabIndex = 2;
            this.label1.Text = resources.GetString("label1.Text");
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(51, 141);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(402, 50);
            this.label2.TabIndex = 3;
            this.label2.Text = resources.GetString("label2.Text");
            // 
            // llTCCLabel
            // 
            this.llTCCLabel.AutoSize = true;
            this.llTCCLabel.Location = new System.Drawing.Point(51, 197);
            this.llTCCLabel.Name = "llTCCLabel";
            this.llTCCLabel.Size = new System.Drawing.Size(197, 13);
            this.llTCCLabel.TabIndex = 4;
            this.llTCCLabel.TabStop = true;
            this.llTCCLabel.Text = "Please provide your TCC (what is this?): ";
            this.llTCCLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.llTCCLabel_LinkClicked);
            // 
            // txtTCC
            // 
            this.txtTCC.Location = new System.Drawing.Point(254, 194);
            this.txtTCC.Name = "txtTCC";
            this.txtTCC.Size = new System.Drawing.Size(100, 20);
            this.txtTCC.TabIndex = 5;
            // 
            // lblTCCError
            // 
            this.lblTCCError.AutoSize = true;
            this.lblTCCError.ForeColor = System.Drawing.Color.Red;
            this.lblTCCError.Location = new System.Drawing.Point(51, 225);
            this.lblTCCError.Name = "lblTCCError";
            this.lblTCCError.Size = new System.Drawing.Size(204, 13);
            this.lblTCCError.TabIndex = 6;
            this.lblTCCError.Text = "TCC must be a 5-digit alphanumeric code.";
            this.lblTCCError.Visible = false;
            // 
            // Ten99SubmissionOptions
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.lblTCCError);
            this.Controls.Add(this.txtTCC);
            this.Controls.Add(this.llTCCLabel);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.rbManualSubmit);
            this.Controls.Add(this.rbAutoSubmit);
            this.Name = "Ten99SubmissionOptions";
            this.WizDescription = "Please select the submission method that you would like to use.";
            this.WizTitle = "Submission Methods";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.RadioButton rbAutoSubmit;
        private System.Windows.Forms.RadioButton rbManualSubmit;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.LinkLabel llTCCLabel;
        private System.Windows.Forms.TextBox txtTCC;
        private System.Windows.Forms.Label lblTCCError;
    }
}
