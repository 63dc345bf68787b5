using NORVOVEX.CSP.Setup.Properties;

namespace NORVOVEX.CSP.Setup.Views
{
    partial class UninstallView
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
                new System.ComponentModel.ComponentResourceManager(typeof(UninstallView));
            this.uninstallButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.deleteUserDataCheckbox = new System.Windows.Forms.CheckBox();
            this.infoLabel = new System.Windows.Forms.Label();
            this.SuspendLayout();
            //
            // uninstallButton
            //
            resources.ApplyResources(this.uninstallButton, "uninstallButton");
            this.uninstallButton.Name = "uninstallButton";
            this.uninstallButton.UseVisualStyleBackColor = true;
            this.uninstallButton.Click += new System.EventHandler(this.UninstallButtonClick);
            //
            // cancelButton
            //
            resources.ApplyResources(this.cancelButton, "cancelButton");
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.UseVisualStyleBackColor = true;
            this.cancelButton.Click += new System.EventHandler(this.CancelButtonClick);
            //
            // deleteUserDataCheckbox
            //
            resources.ApplyResources(this.deleteUserDataCheckbox, "deleteUserDataCheckbox");
            this.deleteUserDataCheckbox.Name = "deleteUserDataCheckbox";
            this.deleteUserDataCheckbox.UseVisualStyleBackColor = true;
            //
            // infoLabel
            //
            resources.ApplyResources(this.infoLabel, "infoLabel");
            this.infoLabel.Name = "infoLabel";
            //
            // UninstallView
            //
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.infoLabel);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.uninstallButton);
            this.Controls.Add(this.deleteUserDataCheckbox);
            this.Name = "UninstallView";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
        private System.Windows.Forms.Button uninstallButton;
        private System.Windows.Forms.Button cancelButton;
        private System.Windows.Forms.CheckBox deleteUserDataCheckbox;
        private System.Windows.Forms.Label infoLabel;
    }
}
