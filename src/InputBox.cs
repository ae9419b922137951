/*
 * Modal prompt dialog. Static Show fills the caption, prompt and preselected default text, blocks
 * until closed, and returns the typed text only on OK, otherwise an empty string.
 */
using System;
using System.Windows.Forms;

namespace PelriDor
{
    public class InputBox : Form
    {
        private System.Windows.Forms.Button IBOK;
        private System.Windows.Forms.Button IBC;
        private System.Windows.Forms.TextBox IBTB;
        private System.Windows.Forms.Label IBT;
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
            this.IBOK = new System.Windows.Forms.Button();
            this.IBC = new System.Windows.Forms.Button();
            this.IBTB = new System.Windows.Forms.TextBox();
            this.IBT = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // IBOK
            // 
            this.IBOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.IBOK.Location = new System.Drawing.Point(124, 82);
            this.IBOK.Name = "IBOK";
            this.IBOK.Size = new System.Drawing.Size(75, 23);
            this.IBOK.TabIndex = 0;
            this.IBOK.Text = "OK";
            this.IBOK.UseVisualStyleBackColor = true;
            // 
            // IBC
            // 
            this.IBC.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.IBC.Location = new System.Drawing.Point(205, 82);
            this.IBC.Name = "IBC";
            this.IBC.Size = new System.Drawing.Size(75, 23);
            this.IBC.TabIndex = 1;
            this.IBC.Text = "Cancel";
            this.IBC.UseVisualStyleBackColor = true;
            // 
            // IBTB
            // 
            this.IBTB.Location = new System.Drawing.Point(12, 47);
            this.IBTB.Name = "IBTB";
            this.IBTB.Size = new System.Drawing.Size(265, 20);
            this.IBTB.TabIndex = 2;
            // 
            // IBT
            // 
            this.IBT.Location = new System.Drawing.Point(12, 9);
            this.IBT.Name = "IBT";
            this.IBT.Size = new System.Drawing.Size(265, 26);
            this.IBT.TabIndex = 3;
            // 
            // InputBox
            // 
            this.AcceptButton = this.IBOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.IBC;
            this.ClientSize = new System.Drawing.Size(292, 117);
            this.Controls.Add(this.IBT);
            this.Controls.Add(this.IBTB);
            this.Controls.Add(this.IBC);
            this.Controls.Add(this.IBOK);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "InputBox";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.TopMost = true;
            this.Shown += new System.EventHandler(this.InputBox_Shown);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        public InputBox()
        {

            InitializeComponent();

        }

        public static string Show(string text, string caption, string input)
        {
            InputBox ib = new InputBox();
            ib.Text = caption;
            ib.IBT.Text = text;
            ib.IBTB.Text = input;
            ib.IBTB.SelectAll();
            DialogResult dr = ib.ShowDialog();
            // The text is read before Dispose releases the controls.
            string output = ib.IBTB.Text;
            ib.Dispose();

            // Cancel, Escape or closing the window give "", the same as confirming an empty box.
            if (dr == DialogResult.OK)
                return output;
            else
                return "";
        }

        private void InputBox_Shown(object sender, EventArgs e)
        {
            // Focusing the box on show lets typing replace the preselected default text.
            IBTB.Focus();
        }

    }
}
