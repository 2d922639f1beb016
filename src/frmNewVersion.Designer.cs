using System.ComponentModel;
using System.Windows.Forms;

namespace pdfReducer
{
    public partial class frmNewVersion
    {
        // Form overrides dispose to clean up the component list.
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        // Required by the Windows Form Designer
        private IContainer components;
        internal TextBox TextBox1;
        internal LinkLabel LinkLabel1;
        internal Button btnNotNow;
        internal Button btnGoToDownloadPage;
        internal CheckBox chkAutoCheckVersion;
        private Button btnUpdateNow;
        private ProgressBar progressBar1;

        private void InitializeComponent()
        {
            var resources = new System.ComponentModel.ComponentResourceManager(typeof(frmNewVersion));
            this.TextBox1 = new System.Windows.Forms.TextBox();
            this.LinkLabel1 = new System.Windows.Forms.LinkLabel();
            this.btnNotNow = new System.Windows.Forms.Button();
            this.btnGoToDownloadPage = new System.Windows.Forms.Button();
            this.chkAutoCheckVersion = new System.Windows.Forms.CheckBox();
            this.btnUpdateNow = new System.Windows.Forms.Button();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.SuspendLayout();
            // 
            // TextBox1
            // 
            resources.ApplyResources(this.TextBox1, "TextBox1");
            this.TextBox1.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.TextBox1.Name = "TextBox1";
            this.TextBox1.ReadOnly = true;
            this.TextBox1.TabStop = false;
            // 
            // LinkLabel1
            // 
            resources.ApplyResources(this.LinkLabel1, "LinkLabel1");
            this.LinkLabel1.Name = "LinkLabel1";
            this.LinkLabel1.TabStop = true;
            this.LinkLabel1.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.LinkLabel1_LinkClicked);
            // 
            // btnNotNow
            // 
            resources.ApplyResources(this.btnNotNow, "btnNotNow");
            this.btnNotNow.Name = "btnNotNow";
            this.btnNotNow.UseVisualStyleBackColor = true;
            this.btnNotNow.Click += new System.EventHandler(this.btnNotNow_Click);
            // 
            // btnGoToDownloadPage
            // 
            resources.ApplyResources(this.btnGoToDownloadPage, "btnGoToDownloadPage");
            this.btnGoToDownloadPage.Name = "btnGoToDownloadPage";
            this.btnGoToDownloadPage.UseVisualStyleBackColor = true;
            this.btnGoToDownloadPage.Click += new System.EventHandler(this.btnGoToDownloadPage_Click);
            // 
            // chkAutoCheckVersion
            // 
            resources.ApplyResources(this.chkAutoCheckVersion, "chkAutoCheckVersion");
            this.chkAutoCheckVersion.Name = "chkAutoCheckVersion";
            this.chkAutoCheckVersion.UseVisualStyleBackColor = true;
            this.chkAutoCheckVersion.CheckedChanged += new System.EventHandler(this.chkAutoCheckVersion_CheckedChanged);
            // 
            // btnUpdateNow
            // 
            resources.ApplyResources(this.btnUpdateNow, "btnUpdateNow");
            this.btnUpdateNow.Name = "btnUpdateNow";
            this.btnUpdateNow.UseVisualStyleBackColor = true;
            this.btnUpdateNow.Click += new System.EventHandler(this.btnUpdateNow_Click);
            // 
            // progressBar1
            // 
            resources.ApplyResources(this.progressBar1, "progressBar1");
            this.progressBar1.Name = "progressBar1";
            // 
            // frmNewVersion
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.progressBar1);
            this.Controls.Add(this.btnUpdateNow);
            this.Controls.Add(this.LinkLabel1);
            this.Controls.Add(this.btnNotNow);
            this.Controls.Add(this.btnGoToDownloadPage);
            this.Controls.Add(this.chkAutoCheckVersion);
            this.Controls.Add(this.TextBox1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmNewVersion";
            this.Load += new System.EventHandler(this.frmNewVersion_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
