/*
 * Chooses a silent action from the first command-line word. -build runs the package builder, and a
 * failure is logged and turned into an exit status. -install, -update and -uninstall check
 * administrator rights when setup is machine-wide, then run the matching task and write its
 * progress to the console. Any other word prints the usage text.
 */
using System;
using NORVOVEX.CSP.Setup.Properties;
using NORVOVEX.CSP.Setup.Tasks;

namespace NORVOVEX.CSP.Setup
{
    /// <summary>
    /// The silent setup that scripts and the uninstall entry run. Without a synchronization
    /// context each task's Execute blocks until the task has completed or failed, and the tasks set
    /// the exit status themselves.
    /// </summary>
    public class CommandLineSetup
    {
        private readonly ArgsCollection _args;

        public CommandLineSetup(ArgsCollection args)
        {
            _args = args;
        }

        public void Run()
        {
            if (_args.FirstIs("-build"))
            {
                try
                {
                    // The builder gets only the words after -build.
                    new PackageBuilder().Execute(_args.SkipFirst());
                }
                catch (Exception e)
                {
                    Utils.Log(e);
                    Utils.ProcessExitStatus = Utils.ExitStatus.BuildFailed;
                }
            }
            else if (_args.FirstIs("-install") || _args.FirstIs("-update") || _args.FirstIs("-uninstall"))
            {
                // Machine-wide setup needs an administrator, so the run stops with its own exit
                // status before any task is created.
                if (Utils.Options.MachineGlobalSetup && !Utils.IsUserAdministrator())
                {
                    Console.WriteLine(Resources.AdminRightsRequired);
                    Utils.ProcessExitStatus = Utils.ExitStatus.UserIsNotAdministrator;
                    return;
                }

                // Uninstall skips the version check that install and update go through.
                if (!_args.FirstIs("-uninstall"))
                    InitializeTask.VerifySetupVersion(_args);

                ITask task;
                // Install passes true as the second argument, which InstallView fills from its
                // desktop shortcut box. Update uses the current installation directory and false.
                if (_args.FirstIs("-install"))
                    task = new InstallTask(Utils.Directories.DefaultInstallDirectory, true);
                else if (_args.FirstIs("-update"))
                    task = new UpdateTask(Utils.Directories.GetInstallationDirectory(), false);
                else
                    task = new UninstallTask(false);

                // Each report becomes one console line. For example, Info "Copying" with Percent
                // 40 prints "Copying (40%)", and a report without a percent prints the text alone.
                task.ProgressChanged += p => Console.WriteLine(p.Percent.HasValue ? $"{p.Info} ({p.Percent}%)" : p.Info);
                task.Execute();
            }
            else
            {
                Console.WriteLine(Resources.Program_CmdLineOpts_Row1);
                Console.WriteLine(Resources.Program_CmdLineOpts_Row2);
                Console.WriteLine(Resources.Program_CmdLineOpts_Row3);
                Console.WriteLine(Resources.Program_CmdLineOpts_Row4);
                // The last two rows splice the option names in between two resource parts.
                Console.WriteLine(Resources.Program_CmdLineOpts_Row6Pt1 + Utils.Options.MachineGlobalSetupOption + Resources.Program_CmdLineOpts_Row6Pt2);
                Console.WriteLine(Resources.Program_CmdLineOpts_Row7Pt1 + Utils.Options.StateLessSetupOption + Resources.Program_CmdLineOpts_Row7Pt2);
            }
        }
    }
}
