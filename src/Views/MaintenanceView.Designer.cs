namespace NORVOVEX.CSP.Setup.Views
{
    partial class MaintenanceView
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
                new System.ComponentModel.ComponentResourceManager(typeof(MaintenanceView));
            this.infoLabel = new System.Windows.Forms.Label();
            this.repairButton = new System.Windows.Forms.Button();
            this.uninstallButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            //
            // infoLabel
            //
            resources.ApplyResources(this.infoLabel, "infoLabel");
            this.infoLabel.Name = "infoLabel";
            //
            // repairButton
            //
            resources.ApplyResources(this.repairButton, "repairButton");
            this.repairButton.Name = "repairButton";
            this.repairButton.UseVisualStyleBackColor = true;
            this.repairButton.Click += new System.EventHandler(this.RepairButtonClick);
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
            // MaintenanceView
            //
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.infoLabel);
            this.Controls.Add(this.repairButton);
            this.Controls.Add(this.uninstallButton);
            this.Controls.Add(this.cancelButton);
            this.Name = "MaintenanceView";
            this.ResumeLayout(false);
        }

        #endregion
        private System.Windows.Forms.Label infoLabel;
        private System.Windows.Forms.Button repairButton;
        private System.Windows.Forms.Button uninstallButton;
        private System.Windows.Forms.Button cancelButton;
    }
}
