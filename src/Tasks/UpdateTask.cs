/*
 * Updates an installed copy in place. It redeploys changed files, recreates shortcuts and rewrites
 * the registry entry, and it returns early for a machine-wide setup without admin rights. On
 * completion a GUI setup starts the executable returned by Utils.Files.GetExe with "run" and
 * exits. A non-GUI setup reports the new version instead.
 */
using System;
using NORVOVEX.CSP.Setup.Properties;
using NORVOVEX.CSP.Setup.Views;

namespace NORVOVEX.CSP.Setup.Tasks
{
    public class UpdateTask : DeployTask
    {
        private readonly string _targetDirectory;
        private string _version;
        private readonly bool _createDesktopShortcut;

        public UpdateTask(string targetDirectory, bool createDesktopShortcut)
        {
            _targetDirectory = Utils.IO.Slashify(targetDirectory);
            _createDesktopShortcut = createDesktopShortcut;
        }

        protected override void DoWork() {
            if (Utils.Options.MachineGlobalSetup && !Utils.IsUserAdministrator())
                return; // can't update without admin rights.
            
            // CanCancelDeploy is never set here, so download progress is reported with cancel
            // disabled.
            _version = DeployApplication(_targetDirectory);
            var steps = new Action[] {
                () => CreateShortcuts(_targetDirectory, _createDesktopShortcut),
                () => RegisterApplication(_targetDirectory, _version)
            };

            foreach (var step in steps) {
                step();
            }
        }
        protected override void TaskCompleted() {
            if (Utils.Options.GUISetup) {
                Utils.Process.Start(Utils.Files.GetExe(), "run", false);
                Utils.Exit();
            } else {
                var message = string.Format(Resources.UpdateTask_Completed, Utils.ApplicationName, _version);
                ReportProgress(message, false);
            }
        }
        protected override void TaskFailed() {
            if (Utils.Options.GUISetup) {
                var message = string.Format(Resources.UpdateTask_Failure, Utils.ApplicationName);
                Utils.Navigator.Goto<TaskCompletedView>(x => x.Run(message, TaskCompletedView.Command.ShowLog));
            } else {
                Utils.ProcessExitStatus = Utils.ExitStatus.UpdateFailed;
            }
        }
    }
}
