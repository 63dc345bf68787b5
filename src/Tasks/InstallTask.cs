/*
 * Installs into a chosen directory. It deploys the files, then migrates old settings, creates
 * shortcuts and registers the application, in that order. Cancellation is checked before each
 * step, and a cancelled install is removed along with its user data. A failure removes the install
 * but keeps user data, then reports through the GUI or the process exit status.
 */
using System;
using NORVOVEX.CSP.Setup.Properties;
using NORVOVEX.CSP.Setup.Views;

namespace NORVOVEX.CSP.Setup.Tasks
{
    public class InstallTask : DeployTask
    {
        private readonly string _targetDirectory;
        private readonly bool _createDesktopShortcut;
        private string _version;


        public InstallTask(string targetDirectory, bool createDesktopShortcut) {
            _targetDirectory = Utils.IO.Slashify(targetDirectory);
            _createDesktopShortcut = createDesktopShortcut;
            CanCancelDeploy = true;
        }

        protected override void DoWork() {
            // A cancelled deploy returns null. The first loop check then removes everything before
            // any step runs.
            _version = DeployApplication(_targetDirectory);
            var install = new[] {
                new Action(MigrateUserSettings),
                new Action(() => CreateShortcuts(_targetDirectory, _createDesktopShortcut)),
                new Action(() => RegisterApplication(_targetDirectory, _version))
            };

            foreach (var step in install) {
                if (CancellationTokenSource.IsCancellationRequested) {
                    RemoveApplication(_targetDirectory, true);
                    break;
                }

                step();
            }
        }

        protected override void TaskCompleted() {
            var message = string.Format(Resources.InstallTask_Completed, Utils.ApplicationName, _version);
            if (Utils.Options.GUISetup)
                Utils.Navigator.Goto<TaskCompletedView>(x => x.Run(message, TaskCompletedView.Command.Start));
            else
                ReportProgress(message, false);
        }

        protected override void TaskFailed() {
            ReportProgress(Resources.InstallTask_FailureProgress, false);
            RemoveApplication(_targetDirectory, false);
            if (Utils.Options.GUISetup) {
                var message = string.Format(Resources.InstallTask_Failure, Utils.ApplicationName);
                Utils.Navigator.Goto<TaskCompletedView>(x =>
                    x.Run(message, TaskCompletedView.Command.ShowLog));
            } else {
                Utils.ProcessExitStatus = Utils.ExitStatus.InstallFailed;
                
            }
        }

        /// <summary>
        /// Copies each old settings file that exists into the user data directory, overwriting any
        /// file of the same name.
        /// </summary>
        private static void MigrateUserSettings() {
            if (Utils.Options.StateLessSetup)
                return;

            var oldSettingFiles = new[] {Utils.Files.ClickOnceSettingsXML};
            foreach (var file in oldSettingFiles) {
                if (Utils.IO.FileExists(file)) {
                    var filename = Utils.IO.GetFileName(file);
                    var target = Utils.IO.Combine(Utils.Directories.UserData, filename);
                    Utils.IO.Copy(file, target, true);
                }
            }
        }
    }
}
