using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using NORVOVEX.CSP.Setup.Views;
using View = NORVOVEX.CSP.Setup.Views.View;
using Xunit;

namespace NORVOVEX.CSP.Setup.Tests
{
    /// <summary>
    /// The setup window, driven through the real Shell, Navigator, views and tasks against a local
    /// package. One UI thread and one Shell serve every test: the tasks keep the first
    /// synchronization context that they see.
    /// </summary>
    public class ShellTests : IDisposable
    {
        private static readonly Shell Window = StartWindow();
        private readonly Server _server = new Server();
        private readonly string _setup;

        public ShellTests()
        {
            _setup = Harness.SetupCopy(_server);
            _server.Build(_setup, "1.0.0.0");
            Harness.PointAt(_server.Root);
            On(() =>
            {
                Utils.Options.InitializeOptions();
                Utils.Initialize();
                Utils.Registry.DeleteKey(Utils.Registry.CabasUninstallDirectory);
            });
        }

        public void Dispose() => _server.Dispose();

        private static Shell StartWindow()
        {
            Shell shell = null;
            var shown = new ManualResetEventSlim();
            var thread = new Thread(() =>
            {
                shell = new Shell();
                shell.Shown += (s, e) => shown.Set();
                Application.Run(shell);
            }) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            Assert.True(shown.Wait(TimeSpan.FromSeconds(60)), "the window did not open");
            return shell;
        }

        private static void On(Action action) => Window.Invoke(action);

        private static T On<T>(Func<T> function) => (T)Window.Invoke(function);

        /// <summary>
        /// What Program.Main does before the window runs, then Shell.Run. The first word "run" is how
        /// the setup starts its own relaunched copy: it passes by VerifySetupLocation, which reads the
        /// entry assembly that a test host does not have.
        /// </summary>
        private static void Start(params string[] args) => On(() =>
        {
            Utils.Options.InitializeOptions();
            var rest = Utils.Options.Parse(new ArgsCollection(args));
            Utils.Initialize();
            Window.Run(rest);
        });

        private static T Screen<T>() where T : View
        {
            var panel = Window.Controls.Find("contentPanel", false)[0];
            Harness.WaitFor(() => On(() => panel.Controls.Count == 1 && panel.Controls[0] is T), typeof(T).Name);
            return On(() => (T)panel.Controls[0]);
        }

        private static Control Part(View view, string name) => On(() => view.Controls.Find(name, true)[0]);

        private static void Click(View view, string button) => On(() => ((Button)Part(view, button)).PerformClick());

        private static string Exe => Path.Combine(Utils.Directories.GetInstallationDirectory(), "NORVOVEX.Client.Shell.exe");

        private static void Install(params string[] options)
        {
            Start(options.Concat(new[] { "run" }).ToArray());
            var install = Screen<InstallView>();
            Assert.Contains("1.0.0.0", Part(install, "versionLabel").Text);
            Click(install, "installButton");

            var done = Screen<TaskCompletedView>();
            Assert.Contains("1.0.0.0", Part(done, "messageLabel").Text);
            Assert.Equal("Start", Part(done, "commandButton").Text);
            Assert.True(File.Exists(Exe));
        }

        [Fact]
        public void InstallThenRepairFromMaintenance()
        {
            Install();
            File.Delete(Exe + ".config");

            Start("run");
            Click(Screen<MaintenanceView>(), "repairButton");
            var done = Screen<TaskCompletedView>();
            Assert.Contains("repaired", Part(done, "messageLabel").Text);
            Assert.True(File.Exists(Exe + ".config"));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void UninstallRemovesUserDataOnlyWhenAsked(bool deleteUserData)
        {
            Install();
            Directory.CreateDirectory(Utils.Directories.UserData);
            var installed = Exe;

            Start("run");
            Click(Screen<MaintenanceView>(), "uninstallButton");
            var uninstall = Screen<UninstallView>();
            On(() => ((CheckBox)Part(uninstall, "deleteUserDataCheckbox")).Checked = deleteUserData);
            Click(uninstall, "uninstallButton");

            var done = Screen<TaskCompletedView>();
            Assert.Contains("uninstalled", Part(done, "messageLabel").Text);
            Assert.False(On(() => Part(done, "commandButton").Visible));
            Assert.False(File.Exists(installed));
            Assert.False(Utils.IsApplicationInstalled());
            Assert.Equal(!deleteUserData, Directory.Exists(Utils.Directories.UserData));
        }

        [Fact]
        public void MachineGlobalInstallIsTheMachinesEntry()
        {
            // Under Mono the machine's folders are "": they are relative to the current folder.
            Environment.CurrentDirectory = Harness.NewTempDirectory();
            Install(Utils.Options.MachineGlobalSetupOption);
            Assert.NotNull(Microsoft.Win32.Registry.LocalMachine.OpenSubKey(Utils.Registry.CabasUninstallDirectory));
            Assert.Null(Microsoft.Win32.Registry.CurrentUser.OpenSubKey(Utils.Registry.CabasUninstallDirectory));

            Start(Utils.Options.MachineGlobalSetupOption, "run");
            Click(Screen<MaintenanceView>(), "uninstallButton");
            Click(Screen<UninstallView>(), "uninstallButton");
            Screen<TaskCompletedView>();
            Assert.Null(Microsoft.Win32.Registry.LocalMachine.OpenSubKey(Utils.Registry.CabasUninstallDirectory));
        }

        [Fact]
        public void AFailedSystemCheckEndsSetup()
        {
            // setup.exe as its own process on a machine (a Mono registry of its own) with .NET 4.6.2;
            // xdotool presses Enter on the message.
            var machine = Harness.NewTempDirectory();
            Process.Start("cp", $"-r /etc/mono/registry/LocalMachine {machine}").WaitForExit();
            File.WriteAllText(Path.Combine(machine, "LocalMachine", "software", "microsoft", "net framework setup", "ndp", "v4", "full", "values.xml"),
                "<values><value name=\"Version\" type=\"string\">4.6.01590</value><value name=\"Release\" type=\"int\">394802</value></values>");
            var home = Harness.NewTempDirectory();
            using (var ok = Process.Start(new ProcessStartInfo("xdotool", "search --sync --onlyvisible --name \"^System requirements$\" key --window %1 Return") { UseShellExecute = false }))
            {
                var result = Harness.RunSetup(_setup, home, home, new string[0], machineRegistry: machine);
                if (!ok.HasExited)
                    ok.Kill();
                Assert.True(result.ExitCode == 0, result.Output);
                Assert.False(File.Exists(Path.Combine(home, "cspsetup.log")));
            }
        }

        [Fact]
        public void InstallWithTheServerGoneEndsWithTheLog()
        {
            Start("run");
            var install = Screen<InstallView>();
            _server.Dispose();
            Click(install, "installButton");

            var done = Screen<TaskCompletedView>();
            Assert.Equal("Show log", Part(done, "commandButton").Text);
            Assert.False(Utils.IsApplicationInstalled());
        }
    }
}
