/*
 * Removes the installed application from the installation directory, including user data when
 * asked, after the VerifyCabasIsNotRunning check. In GUI setup it then shows a completion view on
 * the main thread; on failure without GUI it sets the process exit status instead.
 */
namespace NORVOVEX.CSP.Setup.Tasks {
    public class UninstallTask : DeployTask {
        private readonly bool _deleteUserData;

        public UninstallTask(bool deleteUserData) {
            _deleteUserData = deleteUserData;
        }

        protected override void DoWork() {
            var message = string.Format(Properties.Resources.UninstallTask_DoWork_RemovingApp, Utils.ApplicationName);

            // canCancel is false because this DoWork never checks the cancellation token.
            ReportProgress(message, false);
            
            VerifyCabasIsNotRunning();

            var directory = Utils.Directories.GetInstallationDirectory();

            RemoveApplication(directory, _deleteUserData); 
        }

        /// <summary>
        /// Success without GUI leaves the exit status untouched.
        /// </summary>
        protected override void TaskCompleted() {
            if (Utils.Options.GUISetup) {
                var message = string.Format(Properties.Resources.UninstallTask_Completed, Utils.ApplicationName);
                Utils.Navigator.Goto<Views.TaskCompletedView>(x => x.Run(message, Views.TaskCompletedView.Command.None));
            }
        }

        protected override void TaskFailed() {
            if (Utils.Options.GUISetup) {
                var message = string.Format(Properties.Resources.UninstallTask_Failure, Utils.ApplicationName);
                // The failure view offers the log, where Task has already logged any exception
                // before calling this.
                Utils.Navigator.Goto<Views.TaskCompletedView>(x => x.Run(message, Views.TaskCompletedView.Command.ShowLog));
            }
            else
                Utils.ProcessExitStatus = Utils.ExitStatus.UninstallFailed;
        }
    }
}
