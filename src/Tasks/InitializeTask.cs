/*
 * Decides what setup does at startup. It requires admin rights for a machine-wide non-GUI setup.
 * It replaces itself with a downloaded setup when its own hash does not match the setup manifest,
 * and it relaunches from a temporary copy when it runs from inside the install directory.
 * Otherwise it picks the uninstall, update, maintenance or install view. DoWork only stores the
 * chosen navigation through Goto, and TaskCompleted performs it.
 */
using System;
using System.IO;
using System.Reflection;
using NORVOVEX.CSP.Setup.Properties;
using NORVOVEX.CSP.Setup.Views;

namespace NORVOVEX.CSP.Setup.Tasks
{
    public class InitializeTask : Task
    {
        private ArgsCollection _args;
        private Action _action;

        public InitializeTask(ArgsCollection args)
        {
            _args = args;
        }

        protected override void DoWork() {
            ReportProgress(Resources.InitializeTask_DoWork_Loading, true);

            // The else belongs to the inner if: a machine-wide GUI setup without admin rights adds
            // "run" to an update request, and a non-GUI setup fails.
            if (Utils.Options.MachineGlobalSetup && !Utils.IsUserAdministrator())
                if (Utils.Options.GUISetup) {
                    if(_args.FirstIs("update"))
                        _args = _args.AddOption("run");
                }
                else throw new Exception(Resources.AdminRightsRequired);

            var isApplicationInstalled = Utils.IsApplicationInstalled();
            // && binds tighter than ||, so this matches "uninstall" or "run uninstall". The
            // version check is skipped on this path.
            if (_args.FirstIs("uninstall") || _args.FirstIs("run") && _args.SkipFirst().FirstIs("uninstall")) {
                VerifySetupLocation();
                Goto<UninstallView>(x => x.Run());
                return;
            } else if (_args.FirstIs("run")) {
                _args = _args.SkipFirst();
            } else {
                VerifySetupVersion(_args);
                VerifySetupLocation();
            }

            if (_args.FirstIs("update") && isApplicationInstalled)
                Goto<ProgressView>(x => x.Run(new UpdateTask(Utils.Directories.GetInstallationDirectory(), false)));
            else if(isApplicationInstalled)
                Goto<MaintenanceView>(x => x.Run());
            else 
                Goto<InstallView>(x => x.Run(false));
        }

        protected override void TaskCompleted() {
            _action();
        }
        protected override void TaskFailed() {
            Utils.Navigator.Goto<TaskCompletedView>(x => x.Run(Resources.InitializeTask_TaskFailed_UnableToStart, TaskCompletedView.Command.ShowLog));
        }
        
        /// <summary>
        /// Running from the temporary copy keeps the executing file outside the directory that
        /// deploying and uninstalling rewrite. The copy is refreshed only when it is missing or its
        /// hash differs.
        /// </summary>
        private void VerifySetupLocation() {
            var currentSetupFile = Assembly.GetEntryAssembly().Location;
            var currentSetupDirectory = Utils.IO.GetParentDirectory(currentSetupFile);
            if (!Utils.IsApplicationInstalled())
                return;

            var installationDirectory = Utils.Directories.GetInstallationDirectory();
            if (!currentSetupDirectory.Equals(installationDirectory, StringComparison.CurrentCultureIgnoreCase))
                return;

            var tempSetupFile = Utils.IO.Combine(Utils.IO.GetTempDirectory(), Utils.Files.TempSetupName);
            if (!Utils.IO.FileExists(tempSetupFile) || Utils.IO.GetHash(currentSetupFile) != Utils.IO.GetHash(tempSetupFile))
                Utils.IO.Copy(currentSetupFile, tempSetupFile, true);

            Utils.Process.Start(tempSetupFile, "run", true, Utils.Options.AppendOptions(_args));
            Utils.Exit();
        }

        /// <summary>
        /// Later calls overwrite earlier ones, so only the last navigation chosen is performed.
        /// </summary>
        private void Goto<T>(Action<T> action) where T : View, new() {
            _action = () => Utils.Navigator.Goto<T>(action);
        }

        /// <summary>
        /// The downloaded setup comes from the root selected by true, the same one DeployTask uses
        /// as its fallback. A GUI setup starts it with "run" without waiting. A non-GUI setup waits
        /// and takes its exit code as the process exit status. The current process exits in both
        /// cases.
        /// </summary>
        public static void VerifySetupVersion(ArgsCollection args) {
            var setupManifest = SetupManifest.Load();
            var setupHash = setupManifest.Hash;
            var setupName = setupManifest.Name;
            if (setupHash == Utils.IO.GetHash(Assembly.GetCallingAssembly().Location))
                return;

            // setuphash is invalid - fetch the latest setup.exe of this version and start it instead.
            var tempDirectory = Utils.IO.GetTempDirectory();
            var tempSetupFile = Utils.IO.Combine(tempDirectory, Utils.Files.TempSetupName);
            Utils.IO.CreateWebClient().DownloadFile(Utils.Uris.Create(Utils.Uris.Root(true), setupName), tempSetupFile);
            if (setupHash != Utils.IO.GetHash(tempSetupFile)) {
                Utils.IO.DeleteFile(tempSetupFile);
                throw new Exception(
                    string.Format(Resources.DeployTask_DeployApplication__FileSignatureFailure, setupName));
            }

            if (Utils.Options.GUISetup)
                Utils.Process.Start(tempSetupFile, "run", true, Utils.Options.AppendOptions(args));
            else
                Utils.ProcessExitStatus = (Utils.ExitStatus) Utils.Process.StartAndWait(tempSetupFile, string.Empty, false, Utils.Options.AppendOptions(args));

            Utils.Exit();
        }
    }
}
