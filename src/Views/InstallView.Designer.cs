namespace NORVOVEX.CSP.Setup.Views
{
    partial class InstallView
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
                new System.ComponentModel.ComponentResourceManager(typeof(InstallView));
            this.greetingLabel = new System.Windows.Forms.Label();
            this.versionLabel = new System.Windows.Forms.Label();
            this.desktopShortcutCheckbox = new System.Windows.Forms.CheckBox();
            this.licenseLinkLabel = new System.Windows.Forms.LinkLabel();
            this.installButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            //
            // greetingLabel
            //
            resources.ApplyResources(this.greetingLabel, "greetingLabel");
            this.greetingLabel.Name = "greetingLabel";
            //
            // versionLabel
            //
            resources.ApplyResources(this.versionLabel, "versionLabel");
            this.versionLabel.Name = "versionLabel";
            //
            // desktopShortcutCheckbox
            //
            resources.ApplyResources(this.desktopShortcutCheckbox, "desktopShortcutCheckbox");
            this.desktopShortcutCheckbox.Name = "desktopShortcutCheckbox";
            this.desktopShortcutCheckbox.UseVisualStyleBackColor = true;
            //
            // licenseLinkLabel
            //
            resources.ApplyResources(this.licenseLinkLabel, "licenseLinkLabel");
            this.licenseLinkLabel.Name = "licenseLinkLabel";
            this.licenseLinkLabel.TabStop = true;
            this.licenseLinkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.LicenseLinkLabelLinkClicked);
            //
            // installButton
            //
            resources.ApplyResources(this.installButton, "installButton");
            this.installButton.Name = "installButton";
            this.installButton.UseVisualStyleBackColor = true;
            this.installButton.Click += new System.EventHandler(this.InstallButtonClick);
            //
            // cancelButton
            //
            resources.ApplyResources(this.cancelButton, "cancelButton");
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.UseVisualStyleBackColor = true;
            this.cancelButton.Click += new System.EventHandler(this.CancelButtonClick);
            //
            // InstallView
            //
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.greetingLabel);
            this.Controls.Add(this.versionLabel);
            this.Controls.Add(this.desktopShortcutCheckbox);
            this.Controls.Add(this.licenseLinkLabel);
            this.Controls.Add(this.installButton);
            this.Controls.Add(this.cancelButton);
            this.Name = "InstallView";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
        private System.Windows.Forms.Label greetingLabel;
        private System.Windows.Forms.Label versionLabel;
        private System.Windows.Forms.CheckBox desktopShortcutCheckbox;
        private System.Windows.Forms.LinkLabel licenseLinkLabel;
        private System.Windows.Forms.Button installButton;
        private System.Windows.Forms.Button cancelButton;
    }
}
