/*
 * Modal, fixed-size About dialog with an image and a label. Its one button is both accept and
 * cancel button, so Enter, Escape or a click close it with a Cancel result.
 */
using System.Windows.Forms;

namespace PelriDor
{
    public class AboutBox : Form
    {
        private System.Windows.Forms.Button ABOK;
        private System.Windows.Forms.PictureBox ABPB;
        private System.Windows.Forms.Label ABLT;
        private System.ComponentModel.IContainer components;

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
            this.ABOK = new System.Windows.Forms.Button();
            this.ABPB = new System.Windows.Forms.PictureBox();
            this.ABLT = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.ABPB)).BeginInit();
            this.SuspendLayout();
            // 
            // ABOK
            // 
            this.ABOK.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.ABOK.Location = new System.Drawing.Point(205, 82);
            this.ABOK.Name = "ABOK";
            this.ABOK.Size = new System.Drawing.Size(75, 23);
            this.ABOK.TabIndex = 0;
            this.ABOK.Text = "OK";
            this.ABOK.UseVisualStyleBackColor = true;
            // 
            // ABPB
            // 
            this.ABPB.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.ABPB.Image = global::PelriDor.Properties.Resources.wt;
            this.ABPB.Location = new System.Drawing.Point(12, 32);
            this.ABPB.Name = "ABPB";
            this.ABPB.Size = new System.Drawing.Size(32, 32);
            this.ABPB.TabIndex = 1;
            this.ABPB.TabStop = false;
            // 
            // ABLT
            // 
            this.ABLT.AutoSize = true;
            this.ABLT.Location = new System.Drawing.Point(53, 9);
            this.ABLT.Name = "ABLT";
            this.ABLT.Size = new System.Drawing.Size(0, 13);
            this.ABLT.TabIndex = 2;
            // 
            // AboutBox
            // 
            this.AcceptButton = this.ABOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.ABOK;
            this.ClientSize = new System.Drawing.Size(292, 117);
            this.Controls.Add(this.ABLT);
            this.Controls.Add(this.ABPB);
            this.Controls.Add(this.ABOK);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AboutBox";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "About";
            ((System.ComponentModel.ISupportInitialize)(this.ABPB)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        public AboutBox()
        {

            InitializeComponent();

            // ActiveForm is read before this dialog is shown, so the label starts with the title
            // of the calling window.
            ABLT.Text = ActiveForm.Text + "\n\nVersion: 0.1b (2009 11 13)\ncontact@mail.example";

        }

    }
}
