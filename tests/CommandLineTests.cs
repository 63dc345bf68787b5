using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Xml.Linq;
using Xunit;

namespace NORVOVEX.CSP.Setup.Tests
{
    /// <summary>setup.exe on the command line, run as its own process as scripts run it.</summary>
    public class CommandLineTests : IDisposable
    {
        private readonly Server _server = new Server();
        private readonly string _setup;
        private readonly string _home = Harness.NewTempDirectory();
        private readonly string _workingDirectory = Harness.NewTempDirectory();

        public CommandLineTests()
        {
            _setup = Harness.SetupCopy(_server);
        }

        public void Dispose() => _server.Dispose();

        private static string Hash(string file)
        {
            using (var sha = SHA256.Create())
                return Convert.ToBase64String(sha.ComputeHash(File.ReadAllBytes(file)));
        }

        /// <summary>The uninstall entry as Mono's registry keeps it, or null where there is none.</summary>
        private XElement UninstallEntry()
        {
            var values = Path.Combine(_home, ".mono", "registry", "CurrentUser",
                "software", "microsoft", "windows", "currentversion", "uninstall", "cabas", "values.xml");
            return File.Exists(values) ? XElement.Load(values) : null;
        }

        private string EntryValue(string name) =>
            UninstallEntry().Elements().First(e => (string)e.Attribute("name") == name).Value;

        private (int ExitCode, string Output) Setup(params string[] args) =>
            Harness.RunSetup(_setup, _home, _workingDirectory, args);

        private string StartMenuShortcut => Path.Combine(_workingDirectory, "NORVOVEX Service Platform", "NORVOVEX Service Platform.lnk");

        [Fact]
        public void BuildWritesManifestsAndCompressedFiles()
        {
            var output = _server.Build(_setup, "1.0.0.0", "120.0.1");
            Assert.Contains("Package done.", output);

            var setupManifest = XElement.Load(Path.Combine(_server.Package, "setup.manifest"));
            Assert.Equal("120.0.1", setupManifest.Element("WebViewVersion").Value);
            Assert.Equal("setup.exe", setupManifest.Element("Name").Value);
            Assert.Equal(Hash(Path.Combine(_setup, "setup.exe")), setupManifest.Element("Hash").Value);

            var appManifest = XElement.Load(Path.Combine(_server.Package, "application.manifest"));
            Assert.Equal("1.0.0.0", appManifest.Element("Version").Value);
            var client = appManifest.Element("Files").Elements("File")
                .Single(f => f.Element("Name").Value.EndsWith("NORVOVEX.Client.Shell.exe"));
            var deploy = Directory.GetFiles(_server.Package, "NORVOVEX.Client.Shell.exe.deploy", SearchOption.AllDirectories).Single();
            Assert.Equal(new FileInfo(deploy).Length.ToString(), client.Element("Size").Value);
            using (var gzip = new GZipStream(File.OpenRead(deploy), CompressionMode.Decompress))
            using (var unpacked = new MemoryStream())
            using (var sha = SHA256.Create())
            {
                gzip.CopyTo(unpacked);
                Assert.Equal(Convert.ToBase64String(sha.ComputeHash(unpacked.ToArray())), client.Element("Hash").Value);
            }
        }

        [Fact]
        public void InstallUpdateAndUninstall()
        {
            _server.Build(_setup, "1.0.0.0");
            var install = Setup("-nocloud", "-install");
            Assert.True(install.ExitCode == 0, install.Output);
            Assert.Contains("1.0.0.0", install.Output);
            Assert.Equal("1", EntryValue("NoCloud"));

            var location = EntryValue("InstallLocation");
            var exe = Path.Combine(location, "NORVOVEX.Client.Shell.exe");
            Assert.Equal("1.0.0.0", FileVersionInfo.GetVersionInfo(exe).FileVersion);
            Assert.True(File.Exists(Path.Combine(location, "setup.exe")));
            Assert.Equal("1.0.0.0", EntryValue("DisplayVersion"));
            Assert.Contains("-uninstall", EntryValue("UninstallString"));
            Assert.True(File.Exists(StartMenuShortcut));
            Assert.True(File.Exists(Path.Combine(_home, "Desktop", "NORVOVEX Service Platform.lnk")));

            _server.Build(_setup, "2.0.0.0");
            var update = Setup("-update");
            Assert.True(update.ExitCode == 0, update.Output);
            Assert.Equal("2.0.0.0", FileVersionInfo.GetVersionInfo(exe).FileVersion);
            Assert.Equal("2.0.0.0", EntryValue("DisplayVersion"));
            Assert.Equal("1", EntryValue("NoCloud"));

            // As the uninstall entry runs it: the installed setup.exe.
            var uninstall = Harness.RunSetup(location, _home, _workingDirectory, new[] { "-uninstall" });
            Assert.True(uninstall.ExitCode == 0, uninstall.Output);
            Assert.False(Directory.Exists(location));
            Assert.Null(UninstallEntry());
            Assert.False(File.Exists(StartMenuShortcut));
        }

        [Fact]
        public void ASetupThatDiffersFromTheServedOneInstallsThroughIt()
        {
            _server.Build(_setup, "1.0.0.0");
            // As stubs/serve.sh does: the config of the copy that setup.exe runs from the temp folder.
            File.Copy(Path.Combine(_setup, "setup.exe.config"), Path.Combine(_home, "cabas_setup.exe.config"));
            File.AppendAllText(Path.Combine(_setup, "setup.exe"), "x");

            var install = Setup("-install");
            Assert.True(install.ExitCode == 0, install.Output);
            Assert.Equal(XElement.Load(Path.Combine(_server.Package, "setup.manifest")).Element("Hash").Value,
                Hash(Path.Combine(EntryValue("InstallLocation"), "setup.exe")));
        }

        [Fact]
        public async System.Threading.Tasks.Task TheUninstallEntryGoesOnInTheCopyOnTheUninstallScreen()
        {
            _server.Build(_setup, "1.0.0.0");
            File.Copy(Path.Combine(_setup, "setup.exe.config"), Path.Combine(_home, "cabas_setup.exe.config"));
            Assert.Equal(0, Setup("-install").ExitCode);

            // The window's form of the entry's command: the installed setup.exe starts its copy in the
            // temp folder and ends; xdotool waits for the copy's uninstall screen.
            var entry = System.Threading.Tasks.Task.Run(() =>
                Harness.RunSetup(EntryValue("InstallLocation"), _home, _workingDirectory, new[] { "uninstall" }));
            using (var screen = Process.Start(new ProcessStartInfo("xdotool", "search --sync --onlyvisible --name \"^Do you want to remove\"") { UseShellExecute = false }))
            {
                var shown = screen.WaitForExit(60000);
                if (!shown)
                    screen.Kill();
                Process.Start("pkill", $"-f \"{_home}/cabas_setup.exe\"").WaitForExit();
                Assert.True(shown, "no uninstall screen");
                Assert.Equal(0, (await entry).ExitCode);
            }
        }

        [Fact]
        public void InstallFallsBackWhenTheDefaultSiteIsDown()
        {
            // The default site is down: it takes each connection and drops it a second later,
            // so that the downloads that run side by side all fail there.
            var down = new TcpListener(IPAddress.Loopback, 0);
            down.Start();
            System.Threading.Tasks.Task.Run(async () =>
            {
                while (true)
                {
                    var client = await down.AcceptTcpClientAsync();
                    _ = System.Threading.Tasks.Task.Delay(1000).ContinueWith(t => client.Close());
                }
            });
            var setup = Harness.SetupCopy(_server, $"http://127.0.0.1:{((IPEndPoint)down.LocalEndpoint).Port}/$web/CabasSetup/");
            _server.Build(setup, "1.0.0.0");
            var install = Harness.RunSetup(setup, _home, _workingDirectory, new[] { "-install" });
            down.Stop();
            Assert.True(install.ExitCode == 0, install.Output);
            Assert.Equal("1.0.0.0", EntryValue("DisplayVersion"));
        }

        [Fact]
        public void AnEntryWithoutInstallLocationCountsAsNotInstalled()
        {
            // As a registration stopped after its first values leaves it.
            var entry = Path.Combine(_home, ".mono", "registry", "CurrentUser",
                "software", "microsoft", "windows", "currentversion", "uninstall", "cabas");
            Directory.CreateDirectory(entry);
            File.WriteAllText(Path.Combine(entry, "values.xml"),
                "<values><value name=\"DisplayName\" type=\"string\">NORVOVEX Service Platform</value></values>");
            _server.Build(_setup, "1.0.0.0");

            var install = Setup("-install");
            Assert.True(install.ExitCode == 0, install.Output);
            Assert.Equal("1.0.0.0", EntryValue("DisplayVersion"));
        }

        [Fact]
        public void StatelessInstallLeavesNoEntryAndNoShortcuts()
        {
            _server.Build(_setup, "1.0.0.0");
            var install = Setup("-stateless", "-install");
            Assert.True(install.ExitCode == 0, install.Output);
            Assert.True(File.Exists(Path.Combine(_home, ".local", "share", "NORVOVEX Group AB", "NORVOVEX Service Platform",
                "Application", "NORVOVEX.Client.Shell.exe")));
            Assert.Null(UninstallEntry());
            Assert.False(File.Exists(StartMenuShortcut));
        }

        [Fact]
        public void MachineGlobalSetupNeedsAnAdministrator()
        {
            var notAdministrator = Harness.RunSetup(_setup, _home, _workingDirectory, new[] { "-machineglobal", "-install" }, true);
            Assert.Equal((int)Utils.ExitStatus.UserIsNotAdministrator, notAdministrator.ExitCode);
            Assert.Contains("Administrator rights are required", notAdministrator.Output);
        }

        [Fact]
        public void LogHistoryOptionsDecideWhenTheOldLogGoes()
        {
            var log = Path.Combine(_home, "cspsetup.log");
            File.WriteAllText(log, new string('x', 40 * 1024));
            Setup("-largeloghistory", "-help");
            Assert.True(File.Exists(log));
            Setup("-help");
            Assert.False(File.Exists(log));

            File.WriteAllText(log, "x");
            Setup("-nologhistory", "-help");
            Assert.False(File.Exists(log));
        }

        [Fact]
        public void FailuresAndUsageGiveTheirExitCodes()
        {
            var illegal = Setup("-machineglobal", "-stateless", "-install");
            Assert.Equal((int)Utils.ExitStatus.InstallFailed, illegal.ExitCode);

            var missingInput = Setup("-build", "1.0", "100.0", "/no/such/folder", _workingDirectory);
            Assert.Contains("Cannot find <input_dir>", missingInput.Output);

            var noLanguage = Setup("-nolanguage", "-uninstall");
            Assert.Contains("Removing", noLanguage.Output);

            var usage = Setup("-help");
            Assert.Equal(0, usage.ExitCode);
            Assert.Contains(Utils.Options.MachineGlobalSetupOption, usage.Output);
            Assert.Contains(Utils.Options.StateLessSetupOption, usage.Output);
        }
    }
}
