namespace NORVOVEX.CSP.Setup.Views
{
    partial class ProgressView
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

        #region Component Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources =
                new System.ComponentModel.ComponentResourceManager(typeof(ProgressView));
            this.infoLabel = new System.Windows.Forms.Label();
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.fallbackDownloadPicturebox = new System.Windows.Forms.PictureBox();
            this.cancelButton = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.fallbackDownloadPicturebox)).BeginInit();
            this.SuspendLayout();
            //
            // infoLabel
            //
            resources.ApplyResources(this.infoLabel, "infoLabel");
            this.infoLabel.Name = "infoLabel";
            //
            // progressBar
            //
            resources.ApplyResources(this.progressBar, "progressBar");
            this.progressBar.Name = "progressBar";
            //
            // fallbackDownloadPicturebox
            //
            resources.ApplyResources(this.fallbackDownloadPicturebox, "fallbackDownloadPicturebox");
            this.fallbackDownloadPicturebox.Name = "fallbackDownloadPicturebox";
            this.fallbackDownloadPicturebox.TabStop = false;
            //
            // cancelButton
            //
            resources.ApplyResources(this.cancelButton, "cancelButton");
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.UseVisualStyleBackColor = true;
            this.cancelButton.Click += new System.EventHandler(this.CancelButtonClick);
            //
            // ProgressView
            //
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.infoLabel);
            this.Controls.Add(this.progressBar);
            this.Controls.Add(this.fallbackDownloadPicturebox);
            this.Controls.Add(this.cancelButton);
            this.Name = "ProgressView";
            ((System.ComponentModel.ISupportInitialize)(this.fallbackDownloadPicturebox)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion
        private System.Windows.Forms.Label infoLabel;
        private System.Windows.Forms.ProgressBar progressBar;
        private System.Windows.Forms.PictureBox fallbackDownloadPicturebox;
        private System.Windows.Forms.Button cancelButton;
    }
}
