/*
 * A modal dialog with one text box and one close button, laid out from the form's resources; Enter
 * and Escape both press the close button, which returns Cancel.
 */
using System.ComponentModel;
using System.Windows.Forms;

namespace NORVOVEX.CSP.Setup
{
    public class LicenseAgreementForm : Form
    {
        private IContainer components = null;
        private Button closeButton;
        private TextBox textBox1;

        public LicenseAgreementForm()
        {
            this.InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(LicenseAgreementForm));
            this.closeButton = new Button();
            this.textBox1 = new TextBox();
            base.SuspendLayout();
            resources.ApplyResources(this.closeButton, "closeButton");
            this.closeButton.DialogResult = DialogResult.Cancel;
            this.closeButton.Name = "closeButton";
            this.closeButton.UseVisualStyleBackColor = true;
            resources.ApplyResources(this.textBox1, "textBox1");
            this.textBox1.Name = "textBox1";
            base.AcceptButton = this.closeButton;
            resources.ApplyResources(this, "$this");
            base.AutoScaleMode = AutoScaleMode.Font;
            base.CancelButton = this.closeButton;
            base.Controls.Add(this.textBox1);
            base.Controls.Add(this.closeButton);
            base.FormBorderStyle = FormBorderStyle.SizableToolWindow;
            base.MaximizeBox = false;
            base.MinimizeBox = false;
            base.Name = "LicenseAgreementForm";
            base.ShowIcon = false;
            base.ResumeLayout(false);
            base.PerformLayout();
        }
    }
}
