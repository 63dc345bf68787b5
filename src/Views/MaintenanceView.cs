/*
 * Shown when the app is already installed. Repair goes straight to ProgressView with a RepairTask,
 * uninstall moves on to UninstallView, and cancel exits setup.
 */
using NORVOVEX.CSP.Setup.Properties;
using NORVOVEX.CSP.Setup.Tasks;
using System;

namespace NORVOVEX.CSP.Setup.Views
{
    public partial class MaintenanceView : View
    {
        public MaintenanceView()
        {
            InitializeComponent();
        }

        public void Run()
        {
            infoLabel.Text = string.Format(Resources.MaintenanceView_AppInstalled, Utils.ApplicationName);
            SetCancelButton(cancelButton);
        }

        private void RepairButtonClick(object sender, EventArgs e)
        {
            var task = new RepairTask();
            Utils.Navigator.Goto<ProgressView>(x => x.Run(task));
        }

        private void UninstallButtonClick(object sender, EventArgs e)
        {
            // Uninstall opens another page rather than starting a task here.
            Utils.Navigator.Goto<UninstallView>(x => x.Run());
        }

        private void CancelButtonClick(object sender, EventArgs e)
        {
            Utils.Exit();
        }
    }
}
