/*
 * Repairs the registered installation. It waits until none of the setup's executables is running,
 * redeploys into the registered directory, rewrites the uninstall entry and recreates start-menu
 * and desktop shortcuts. It reports the outcome through TaskCompletedView.
 */
using NORVOVEX.CSP.Setup.Properties;
using NORVOVEX.CSP.Setup.Views;

namespace NORVOVEX.CSP.Setup.Tasks
{
    public class RepairTask : DeployTask {

        protected override void DoWork() {
            // Checked here before deploying, whereas DeployApplication checks only when some file
            // differs.
            VerifyCabasIsNotRunning();

            var installationDirectory = Utils.Directories.GetInstallationDirectory();
            var version = DeployApplication(installationDirectory);
            RegisterApplication(installationDirectory, version);
            CreateShortcuts(installationDirectory, true);
        }
        protected override void TaskCompleted() {
            var message = string.Format(Resources.RepairTask_Completed, Utils.ApplicationName);
            Utils.Navigator.Goto<TaskCompletedView>(x => x.Run(message, TaskCompletedView.Command.Start));
        }
        protected override void TaskFailed() {
            var message = string.Format(Resources.RepairTask_Failure, Utils.ApplicationName);
            Utils.Navigator.Goto<TaskCompletedView>(x => x.Run(message, TaskCompletedView.Command.ShowLog));
        }
    }
}
