namespace NORVOVEX.CSP.Setup.Views
{
    partial class TaskCompletedView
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
                new System.ComponentModel.ComponentResourceManager(typeof(TaskCompletedView));
            this.messageLabel = new System.Windows.Forms.Label();
            this.commandButton = new System.Windows.Forms.Button();
            this.closeButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            //
            // messageLabel
            //
            resources.ApplyResources(this.messageLabel, "messageLabel");
            this.messageLabel.Name = "messageLabel";
            //
            // commandButton
            //
            resources.ApplyResources(this.commandButton, "commandButton");
            this.commandButton.Name = "commandButton";
            this.commandButton.UseVisualStyleBackColor = true;
            this.commandButton.Click += new System.EventHandler(this.CommandButtonClick);
            //
            // closeButton
            //
            resources.ApplyResources(this.closeButton, "closeButton");
            this.closeButton.Name = "closeButton";
            this.closeButton.UseVisualStyleBackColor = true;
            this.closeButton.Click += new System.EventHandler(this.CloseButtonClick);
            //
            // TaskCompletedView
            //
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.messageLabel);
            this.Controls.Add(this.commandButton);
            this.Controls.Add(this.closeButton);
            this.Name = "TaskCompletedView";
            this.ResumeLayout(false);
        }

        #endregion
        private System.Windows.Forms.Label messageLabel;
        private System.Windows.Forms.Button commandButton;
        private System.Windows.Forms.Button closeButton;
    }
}
