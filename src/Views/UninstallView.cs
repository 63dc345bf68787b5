/*
 * Uninstall confirmation view. Run fills in the message and makes the form's Cancel key trigger
 * the cancel button. Uninstall opens the progress view with an UninstallTask that is told whether
 * to delete user data, and Cancel exits setup.
 */
using NORVOVEX.CSP.Setup.Properties;
using System;
using System.Windows.Forms;

namespace NORVOVEX.CSP.Setup.Views
{
    public partial class UninstallView : View
    {
        public UninstallView()
        {
            InitializeComponent();
        }

        public void Run()
        {
            infoLabel.Text = string.Format(Resources.UninstallView_RemoveApplication, Utils.ApplicationName);
            SetCancelButton(cancelButton);
        }

        private void UninstallButtonClick(object sender, EventArgs e)
        {
            var task = new Tasks.UninstallTask(deleteUserDataCheckbox.Checked);
            Utils.Navigator.Goto<ProgressView>(x => x.Run(task));
        }
        private void CancelButtonClick(object sender, EventArgs e)
        {
            Utils.Exit();
        }
    }
}
