/*
 * Main window of the windowed setup. Once shown, it sets up navigation inside its content panel,
 * checks system requirements unless the first argument is update, and opens a progress view
 * running the initialization task. Requirements are checked in order: each Check sets
 * ContinueAction and builds a warning text, which ShowMessage then displays, and an Exit result
 * closes the application. The nested requirement types test the Windows version with the .NET
 * Framework version read from the registry, and whether the WebView2 runtime is present and new
 * enough.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using NORVOVEX.CSP.Setup.Properties;
using NORVOVEX.CSP.Setup.Tasks;
using NORVOVEX.CSP.Setup.Views;
using Registry = Microsoft.Win32.Registry;
using static NORVOVEX.CSP.Setup.Utils;

namespace NORVOVEX.CSP.Setup
{
    public class Shell : Form
    {
        private IContainer components = null;
        private PictureBox logoPicturebox;
        private Panel contentPanel;

        public Shell()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Called from the Shown handler set in Main, so the form is already on screen when
        /// navigation and the checks begin.
        /// </summary>
        public void Run(ArgsCollection args)
        {
            Text = String.Format(Resources.Shell_Title, ApplicationName);
            // Removing a view from the panel clears the form's default buttons, so the previous
            // view's Accept or Cancel button cannot fire on the next one.
            contentPanel.ControlRemoved += (b, e) =>
            {
                CancelButton = null;
                AcceptButton = null;
            };

            Navigator.InitializeNavigator(contentPanel);
            WindowState = FormWindowState.Normal;

            // An update run skips the checks; when a check returns false, Application.Exit has
            // already been requested and nothing else starts.
            if (!args.FirstIs("update") && !CheckSystemRequirements())
            {
                return;
            }

            try
            {
                // If creating the task or navigating throws, the error is logged and the completed
                // view offers to show the log.
                InitializeTask task = new InitializeTask(args);
                Navigator.Goto<ProgressView>(x => x.Run(task));
            }
            catch (Exception e)
            {
                Utils.Log(e);
                Navigator.Goto<TaskCompletedView>(x => x.Run(Resources.InitializeTask_TaskFailed_UnableToStart, TaskCompletedView.Command.ShowLog));
            }
        }

        /// <summary>
        /// Check runs without arguments, so any failing Windows or .NET Framework test yields Exit;
        /// the order is the 4.5-level check, then WebView2, then the stricter 4.7-level check with
        /// a help button.
        /// </summary>
        private static bool CheckSystemRequirements()
        {
            return Check(new IRequirement[]
            {
                new CspRequirement(
                    new Version(4, 5, 50938), 378675, new Version(5, 1), 
                    Resources.XPandFwkWarning_XPInfo, 
                    Resources.XPandFwkWarning_NetInfo, 
                    Resources.XPandFwkWarning_FrameworkDownloadLink, 
                    Resources.XPandFwkWarning_Title),
                new EdgeWebViewRequirement(),
                new CspRequirementError(
                    new Version(4, 7, 2046), 460798, new Version(6, 1), 
                    Resources.VistaandFwkWarning_VistaInfo,
                    Resources.VistaandFwkWarning_NetInfo,
                    Resources.VistaandFwkWarning_Title,
                    Resources.VistaandFwkWarning_HelpLink)
            });
        }

        /// <summary>
        /// Runs each requirement's Check and acts on the ContinueAction it leaves: Continue shows
        /// nothing, ContinueWithMessage shows the message and goes on, and Exit shows it, requests
        /// exit and returns false at once, skipping the remaining requirements.
        /// </summary>
        private static bool Check(IEnumerable<IRequirement> requirements)
        {
            foreach (var requirement in requirements)
            {
                requirement.Check();
                if (requirement.ContinueAction == FailAction.ContinueWithMessage)
                {
                    requirement.ShowMessage();
                }
                else if (requirement.ContinueAction == FailAction.Exit)
                {
                    requirement.ShowMessage();
                    Application.Exit();
                    return false;
                }
            }

            return true;
        }

        #region Windows forms designer

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(Shell));
            this.logoPicturebox = new PictureBox();
            this.contentPanel = new Panel();
            ((ISupportInitialize)this.logoPicturebox).BeginInit();
            base.SuspendLayout();
            this.logoPicturebox.BackColor = Color.Black;
            resources.ApplyResources(this.logoPicturebox, "logoPicturebox");
            this.logoPicturebox.Name = "logoPicturebox";
            this.logoPicturebox.TabStop = false;
            resources.ApplyResources(this.contentPanel, "contentPanel");
            this.contentPanel.Name = "contentPanel";
            resources.ApplyResources(this, "$this");
            base.AutoScaleMode = AutoScaleMode.Font;
            base.Controls.Add(this.contentPanel);
            base.Controls.Add(this.logoPicturebox);
            base.FormBorderStyle = FormBorderStyle.FixedSingle;
            base.MaximizeBox = false;
            base.MinimizeBox = false;
            base.Name = "Shell";
            ((ISupportInitialize)this.logoPicturebox).EndInit();
            base.ResumeLayout(false);
        }

        #endregion

        /// <summary>
        /// Compares the OS version with a minimum and the registry's .NET 4 Full Version and
        /// Release values with thresholds; each failure adds its text to one warning and sets
        /// ContinueAction to the given failAction.
        /// </summary>
        private class CspRequirement : IRequirement
        {
            private Version DotNetVersion { get; }
            private int DotNetReleaseDword { get; }
            private Version MinimumWindowsVersion { get; }
            private string WindowsVersionTooLowWarning { get; }
            protected string FrameworkVersionTooLowWarning { get; }
            private string FrameworkDownloadLink { get; }
            protected string WarningTitleMessage { get; }
            public FailAction ContinueAction { get; private set; }

            protected string WarningMessage { get; private set; }

            public CspRequirement(Version dotNetVersion, int dotNetReleaseDword, Version minimumWindowsVersion,
                string windowsVersionTooLowWarning, string frameworkVersionTooLowWarning, string frameworkDownloadLink, 
                string warningTitleMessage)
            {
                DotNetVersion = dotNetVersion;
                DotNetReleaseDword = dotNetReleaseDword;
                MinimumWindowsVersion = minimumWindowsVersion;
                WindowsVersionTooLowWarning = windowsVersionTooLowWarning;
                FrameworkVersionTooLowWarning = frameworkVersionTooLowWarning;
                FrameworkDownloadLink = frameworkDownloadLink;
                WarningTitleMessage = warningTitleMessage;

                ContinueAction = FailAction.Continue;
            }

            public void Check(FailAction failAction = FailAction.Exit)
            {
                var warnMessage = new StringBuilder();
                // OSVersion includes build and revision, and a Version whose build is undefined
                // compares lower, so a minimum of 5.1 is met by 5.1.2600.
                if (Environment.OSVersion.Version < MinimumWindowsVersion)
                {
                    warnMessage.AppendLine(WindowsVersionTooLowWarning);
                    warnMessage.AppendLine();
                    ContinueAction = failAction;
                }

                // Registry.LocalMachine formats as its key name, which gives the full key path
                // that Registry.GetValue expects.
                var currentDotNetFrameworkVersionDirectory = $@"{Registry.LocalMachine}\software\microsoft\net framework setup\ndp\v4\full";

                var versionString = Registry.GetValue(currentDotNetFrameworkVersionDirectory, "Version", string.Empty).ToString();
                var releaseString = Registry.GetValue(currentDotNetFrameworkVersionDirectory, "Release", string.Empty).ToString();

                var dotnetVersion = !(string.IsNullOrWhiteSpace(versionString) || !Version.TryParse(versionString, out Version version)) ?
                    version : new Version(0, 0, 0, 0);
                
                var dotnetRelease = !int.TryParse(releaseString, out int i) ? 0 : i;

                // Both values must meet their thresholds: for example, Version 4.8.4084 with
                // Release 528040 passes 4.7.2046 and 460798, while Version 4.6.1590 fails on the
                // version alone.
                if (dotnetVersion.CompareTo(DotNetVersion) < 0 || dotnetRelease < DotNetReleaseDword)
                {
                    CreateFrameworkWarningMessage(warnMessage);
                    ContinueAction = failAction;
                }

                // The message is rebuilt on every call and is empty when both tests pass;
                // ContinueAction is only reset in the constructor.
                WarningMessage = warnMessage.ToString();
            }

            /// <summary>
            /// Virtual so the subclass can replace the download text; here the lead text and the
            /// link end the message, each on its own line.
            /// </summary>
            protected virtual void CreateFrameworkWarningMessage(StringBuilder warnMessage)
            {
                warnMessage.AppendLine(FrameworkVersionTooLowWarning);
                warnMessage.AppendLine();
                warnMessage.AppendLine(Resources.DownloadFwkLeadText + Environment.NewLine + FrameworkDownloadLink);
                warnMessage.AppendLine();
            }

            /// <summary>
            /// OK copies the download link to the clipboard; Cancel just closes the box.
            /// </summary>
            public virtual void ShowMessage()
            {
                var result = MessageBox.Show(WarningMessage, WarningTitleMessage, MessageBoxButtons.OKCancel, MessageBoxIcon.Information);
                if (result == DialogResult.OK)
                {
                    Clipboard.SetText(FrameworkDownloadLink);
                }
            }
        }

        /// <summary>
        /// Result of a requirement check, which decides whether the shell shows a message and
        /// whether it exits.
        /// </summary>
        private enum FailAction
        {
            Continue,
            ContinueWithMessage,
            Exit
        }

        /// <summary>
        /// Check must run before ShowMessage, because it sets ContinueAction and prepares the
        /// displayed text.
        /// </summary>
        private interface IRequirement
        {
            void Check(FailAction failAction = FailAction.Exit);
            FailAction ContinueAction { get; }
            void ShowMessage();
        }

        /// <summary>
        /// Uses the registry and the setup manifest's WebView version to tell whether the WebView2
        /// runtime is missing or too old. Administrators get ContinueWithMessage and an install
        /// offer; other users get Exit and help text.
        /// </summary>
        private class EdgeWebViewRequirement : IRequirement
        {
            /// <summary>
            /// Fixed download path in the downloads directory for the runtime installer.
            /// </summary>
            private static readonly string WebViewInstallerFileName = IO.Combine(Directories.DownloadsDirectory, "MicrosoftEdgeWebview2Setup.exe");

            public FailAction ContinueAction { get; private set; }
            private string WarningMessage { get; set; }

            public EdgeWebViewRequirement()
            {
                this.ContinueAction = FailAction.Continue;
            }

            public void Check(FailAction failAction = FailAction.Exit)
            {
                var warnMessage = new StringBuilder();

                var setupManifest = SetupManifest.Load();
                var manifestWebViewVersion = setupManifest.WebViewVersion ?? string.Empty;
                // Both tests run up front, but the version result counts only when the runtime is
                // found installed.
                var isEdgeWebViewInstalled = Utils.IsWebViewInstalled(WebViewRegistryName, WebViewExeName);

                // Check whether the installed WebView version satisfies the version from the setup manifest
                var isEdgeWebViewVersionValid = Utils.CheckWebViewVersion(WebViewRegistryName, manifestWebViewVersion);

                // Check whether the WebView2 Runtime is installed
                if (!isEdgeWebViewInstalled)
                {
                    warnMessage.AppendLine(Resources.EdgeWebViewWarning_Info);
                    warnMessage.AppendLine();

                    if (Utils.IsUserAdministrator())
                    {
                        this.ContinueAction = FailAction.ContinueWithMessage;
                        warnMessage.AppendLine(Resources.EdgeWebViewWarning_InstallQuestion);
                    }
                    else
                    {
                        this.ContinueAction = FailAction.Exit;
                        warnMessage.AppendLine(Resources.EdgeWebViewWarning_GetHelp);
                    }
                }
                else
                {
                    if (!isEdgeWebViewVersionValid)
                    {
                        warnMessage.AppendLine(Resources.EdgeWebViewVersionWarning_Info);
                        warnMessage.AppendLine();

                        if (Utils.IsUserAdministrator())
                        {
                            this.ContinueAction = FailAction.ContinueWithMessage;
                            warnMessage.AppendLine(Resources.EdgeWebViewWarning_UpdateQuestion);
                        }
                        else
                        {
                            this.ContinueAction = FailAction.Exit;
                            warnMessage.AppendLine(Resources.EdgeWebViewVersionWarning_GetHelp);
                        }
                    }
                }

                this.WarningMessage = warnMessage.ToString();
            }

            /// <summary>
            /// For administrators OK is the only button, so the install runs whenever the box
            /// returns OK; other users just see the message.
            /// </summary>
            public void ShowMessage()
            {
                if (Utils.IsUserAdministrator())
                {
                    if (MessageBox.Show(WarningMessage, Resources.EdgeWebViewWarning_Title, MessageBoxButtons.OK, MessageBoxIcon.Information) == DialogResult.OK)
                    {
                        this.InstallWebViewRuntime();
                    }
                }
                else
                {
                    MessageBox.Show(this.WarningMessage, Resources.EdgeWebViewWarning_Title, MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }

            private void InstallWebViewRuntime()
            {
                // The installer is downloaded first and then run, and the method waits for it to
                // exit, so the requirement loop resumes only after installation.
                Utils.IO.CreateWebClient().DownloadFile(Utils.Uris.WebViewRuntimeInstaller, WebViewInstallerFileName);
                Utils.Process.StartAndWait(WebViewInstallerFileName);
            }
        }

        /// <summary>
        /// Runs the same checks as the base class but passes no download link; its message points
        /// to a help button instead of a link to copy.
        /// </summary>
        private class CspRequirementError : CspRequirement
        {
            private readonly string _helpLink;

            public CspRequirementError(Version dotNetVersion, int dotNetReleaseDword, Version minimumWindowsVersion, string windowsVersionTooLowWarning,
                string frameworkVersionTooLowWarning, string warningTitleMessage, string helpLink) : base (
                    dotNetVersion, dotNetReleaseDword, minimumWindowsVersion, windowsVersionTooLowWarning,
                    frameworkVersionTooLowWarning, null, warningTitleMessage)
            {
                _helpLink = helpLink;
            }

            protected override void CreateFrameworkWarningMessage(StringBuilder warnMessage)
            {
                warnMessage.AppendLine(FrameworkVersionTooLowWarning);
                warnMessage.AppendLine();
                warnMessage.AppendLine(Resources.VistaandFwkWarning_ClickHelpButtonText ?? "");
                warnMessage.AppendLine();
            }

            public override void ShowMessage()
            {
                // Passing a help path makes the message box add a Help button that opens
                // _helpLink.
                MessageBox.Show(WarningMessage, WarningTitleMessage, MessageBoxButtons.OK, MessageBoxIcon.Information,
                    MessageBoxDefaultButton.Button2, default(MessageBoxOptions), _helpLink);
            }
        }
    }
}
