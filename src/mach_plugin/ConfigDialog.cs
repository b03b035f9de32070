/*
 * Shows a fixed-size form whose only content is a centered two-line label that points the user to
 * the 'PlugIn Control' menu. The form holds no settings, and its Load handler does nothing.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.IO.Ports;

namespace mach_plugin
{
    /// <summary>
    /// This is the configuration screen for this plugin.  
    /// It only tells the user that the configuration screens 
    /// are reached through the 'PlugIn Control' menu.
    /// </summary>
    public class ConfigDialog : Form
    {
        Label label1;
        private System.ComponentModel.Container components;

        /// <summary>
        /// Constructor
        /// </summary>
        public ConfigDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The components container is never assigned in this form, so the null check is what keeps
        /// disposal from calling through null.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.SuspendLayout();

            // label1
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(19, 36);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(205, 26);
            this.label1.TabIndex = 0;
            this.label1.Text = "Configuration Screens Are Now Accessed\r\nThrough The 'PlugIn Control' Menu";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;

            // ConfigDialog
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(349, 165);
            this.Controls.Add(this.label1);
            this.Name = "ConfigDialog";
            this.Text = "ConfigDialog";
            this.Load += new System.EventHandler(this.ConfigDialog_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private void ConfigDialog_Load(object sender, EventArgs e)
        {
        }

    }
}
