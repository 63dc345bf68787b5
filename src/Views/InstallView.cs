/*
 * Shows the first page of a fresh install. Run fills the greeting, the version and the shortcut
 * box, and the install button hands a new InstallTask to ProgressView through the navigator. Run
 * must follow construction, because the constructor only builds the controls.
 */
using NORVOVEX.CSP.Setup.Properties;
using NORVOVEX.CSP.Setup.Tasks;
using System;
using System.Windows.Forms;

namespace NORVOVEX.CSP.Setup.Views
{
    public partial class InstallView : View
    {
        public InstallView()
        {
            InitializeComponent();
        }

        public void Run(bool createDesktopShortcut)
        {
            greetingLabel.Text = string.Format(Resources.InstallView_Greeting, Utils.ApplicationName);
            try
            {
                // The designer text of versionLabel serves as a format string with the version as
                // {0}. If reading the version or formatting throws, the label shows the
                // unknown-version text instead.
                versionLabel.Text = string.Format(versionLabel.Text, DeployTask.Version);
            }
            catch (Exception)
            {
                versionLabel.Text = Resources.InstallView_VersionLabel_Unknown;
            }
            // The box starts from the caller's choice, and the install button reads its state only
            // at click time.
            desktopShortcutCheckbox.Checked = createDesktopShortcut;
            SetAcceptButton(installButton);
            SetCancelButton(cancelButton);
        }

        private void LicenseLinkLabelLinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // The license dialog is modal over this view and is disposed once it closes.
            using (var form = new LicenseAgreementForm())
            {
                form.ShowDialog(this);
            }
        }

        private void InstallButtonClick(object sender, EventArgs e)
        {
            var task = new InstallTask(Utils.Directories.DefaultInstallDirectory, desktopShortcutCheckbox.Checked);
            Utils.Navigator.Goto<ProgressView>(x => x.Run(task));
        }

        private void CancelButtonClick(object sender, EventArgs e)
        {
            Utils.Exit();
        }
    }
}
