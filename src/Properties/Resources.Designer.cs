namespace NORVOVEX.CSP.Setup.Properties {

    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;

        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("NORVOVEX.CSP.Setup.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        internal static string AdminRightsRequired {
            get {
                return ResourceManager.GetString("AdminRightsRequired", resourceCulture);
            }
        }

        internal static string AdvancedInstallView_ConfirmLocation {
            get {
                return ResourceManager.GetString("AdvancedInstallView_ConfirmLocation", resourceCulture);
            }
        }

        internal static string AdvancedInstallView_ContinuePrompt {
            get {
                return ResourceManager.GetString("AdvancedInstallView_ContinuePrompt", resourceCulture);
            }
        }

        internal static string AdvancedInstallView_NonEmptyDirectory {
            get {
                return ResourceManager.GetString("AdvancedInstallView_NonEmptyDirectory", resourceCulture);
            }
        }

        internal static global::System.Drawing.Icon norvovex_install {
            get {
                object obj = ResourceManager.GetObject("norvovex_install", resourceCulture);
                return ((global::System.Drawing.Icon)(obj));
            }
        }

        internal static string DeployTask_DeployApplication__FileSignatureFailure {
            get {
                return ResourceManager.GetString("DeployTask_DeployApplication__FileSignatureFailure", resourceCulture);
            }
        }

        internal static string DeployTask_DeployApplication_DownloadingFileList {
            get {
                return ResourceManager.GetString("DeployTask_DeployApplication_DownloadingFileList", resourceCulture);
            }
        }

        internal static string DeployTask_DeployApplication_ErrorDownloadingFile {
            get {
                return ResourceManager.GetString("DeployTask_DeployApplication_ErrorDownloadingFile", resourceCulture);
            }
        }

        internal static string DeployTask_DownloadProgressChanged {
            get {
                return ResourceManager.GetString("DeployTask_DownloadProgressChanged", resourceCulture);
            }
        }

        internal static string DeployTask_RegisterApplication_UpdatingWindowsRegistry {
            get {
                return ResourceManager.GetString("DeployTask_RegisterApplication_UpdatingWindowsRegistry", resourceCulture);
            }
        }

        internal static string DeployTask_VerifyCabasIsNotRunning_DemandRetry {
            get {
                return ResourceManager.GetString("DeployTask_VerifyCabasIsNotRunning_DemandRetry", resourceCulture);
            }
        }

        internal static string DownloadFwkLeadText {
            get {
                return ResourceManager.GetString("DownloadFwkLeadText", resourceCulture);
            }
        }

        internal static string EdgeWebViewVersionWarning_GetHelp {
            get {
                return ResourceManager.GetString("EdgeWebViewVersionWarning_GetHelp", resourceCulture);
            }
        }

        internal static string EdgeWebViewVersionWarning_Info {
            get {
                return ResourceManager.GetString("EdgeWebViewVersionWarning_Info", resourceCulture);
            }
        }

        internal static string EdgeWebViewWarning_GetHelp {
            get {
                return ResourceManager.GetString("EdgeWebViewWarning_GetHelp", resourceCulture);
            }
        }

        internal static string EdgeWebViewWarning_Info {
            get {
                return ResourceManager.GetString("EdgeWebViewWarning_Info", resourceCulture);
            }
        }

        internal static string EdgeWebViewWarning_InstallQuestion {
            get {
                return ResourceManager.GetString("EdgeWebViewWarning_InstallQuestion", resourceCulture);
            }
        }

        internal static string EdgeWebViewWarning_Title {
            get {
                return ResourceManager.GetString("EdgeWebViewWarning_Title", resourceCulture);
            }
        }

        internal static string EdgeWebViewWarning_UpdateQuestion {
            get {
                return ResourceManager.GetString("EdgeWebViewWarning_UpdateQuestion", resourceCulture);
            }
        }

        internal static string InitializeTask_DoWork_Loading {
            get {
                return ResourceManager.GetString("InitializeTask_DoWork_Loading", resourceCulture);
            }
        }

        internal static string InitializeTask_TaskFailed_UnableToStart {
            get {
                return ResourceManager.GetString("InitializeTask_TaskFailed_UnableToStart", resourceCulture);
            }
        }

        internal static global::System.Drawing.Bitmap InstallLogo {
            get {
                object obj = ResourceManager.GetObject("InstallLogo", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }

        internal static string InstallTask_Completed {
            get {
                return ResourceManager.GetString("InstallTask_Completed", resourceCulture);
            }
        }

        internal static string InstallTask_Failure {
            get {
                return ResourceManager.GetString("InstallTask_Failure", resourceCulture);
            }
        }

        internal static string InstallTask_FailureProgress {
            get {
                return ResourceManager.GetString("InstallTask_FailureProgress", resourceCulture);
            }
        }

        internal static string InstallTask_UninstallClickOnceQuestion {
            get {
                return ResourceManager.GetString("InstallTask_UninstallClickOnceQuestion", resourceCulture);
            }
        }

        internal static string InstallView_Greeting {
            get {
                return ResourceManager.GetString("InstallView_Greeting", resourceCulture);
            }
        }

        internal static string InstallView_VersionLabel_Unknown {
            get {
                return ResourceManager.GetString("InstallView_VersionLabel_Unknown", resourceCulture);
            }
        }

        internal static string MaintenanceView_AppInstalled {
            get {
                return ResourceManager.GetString("MaintenanceView_AppInstalled", resourceCulture);
            }
        }

        internal static string Program_CmdLineOpts_Row1 {
            get {
                return ResourceManager.GetString("Program_CmdLineOpts_Row1", resourceCulture);
            }
        }

        internal static string Program_CmdLineOpts_Row2 {
            get {
                return ResourceManager.GetString("Program_CmdLineOpts_Row2", resourceCulture);
            }
        }

        internal static string Program_CmdLineOpts_Row3 {
            get {
                return ResourceManager.GetString("Program_CmdLineOpts_Row3", resourceCulture);
            }
        }

        internal static string Program_CmdLineOpts_Row4 {
            get {
                return ResourceManager.GetString("Program_CmdLineOpts_Row4", resourceCulture);
            }
        }

        internal static string Program_CmdLineOpts_Row6Pt1 {
            get {
                return ResourceManager.GetString("Program_CmdLineOpts_Row6Pt1", resourceCulture);
            }
        }

        internal static string Program_CmdLineOpts_Row6Pt2 {
            get {
                return ResourceManager.GetString("Program_CmdLineOpts_Row6Pt2", resourceCulture);
            }
        }

        internal static string Program_CmdLineOpts_Row7Pt1 {
            get {
                return ResourceManager.GetString("Program_CmdLineOpts_Row7Pt1", resourceCulture);
            }
        }

        internal static string Program_CmdLineOpts_Row7Pt2 {
            get {
                return ResourceManager.GetString("Program_CmdLineOpts_Row7Pt2", resourceCulture);
            }
        }

        internal static string Program_IllegalOptionCombination {
            get {
                return ResourceManager.GetString("Program_IllegalOptionCombination", resourceCulture);
            }
        }

        internal static string Program_UnexpectedSetupError {
            get {
                return ResourceManager.GetString("Program_UnexpectedSetupError", resourceCulture);
            }
        }

        internal static string RepairTask_Completed {
            get {
                return ResourceManager.GetString("RepairTask_Completed", resourceCulture);
            }
        }

        internal static string RepairTask_Failure {
            get {
                return ResourceManager.GetString("RepairTask_Failure", resourceCulture);
            }
        }

        internal static string Shell_Title {
            get {
                return ResourceManager.GetString("Shell_Title", resourceCulture);
            }
        }

        internal static string TaskCompletedView_Command_ShowLog {
            get {
                return ResourceManager.GetString("TaskCompletedView_Command_ShowLog", resourceCulture);
            }
        }

        internal static string TaskCompletedView_Command_Start {
            get {
                return ResourceManager.GetString("TaskCompletedView_Command_Start", resourceCulture);
            }
        }

        internal static string UninstallTask_Completed {
            get {
                return ResourceManager.GetString("UninstallTask_Completed", resourceCulture);
            }
        }

        internal static string UninstallTask_DoWork_RemovingApp {
            get {
                return ResourceManager.GetString("UninstallTask_DoWork_RemovingApp", resourceCulture);
            }
        }

        internal static string UninstallTask_Failure {
            get {
                return ResourceManager.GetString("UninstallTask_Failure", resourceCulture);
            }
        }

        internal static string UninstallView_RemoveApplication {
            get {
                return ResourceManager.GetString("UninstallView_RemoveApplication", resourceCulture);
            }
        }

        internal static string UpdateTask_Completed {
            get {
                return ResourceManager.GetString("UpdateTask_Completed", resourceCulture);
            }
        }

        internal static string UpdateTask_Failure {
            get {
                return ResourceManager.GetString("UpdateTask_Failure", resourceCulture);
            }
        }

        internal static string VistaandFwkWarning_ClickHelpButtonText {
            get {
                return ResourceManager.GetString("VistaandFwkWarning_ClickHelpButtonText", resourceCulture);
            }
        }

        internal static string VistaandFwkWarning_HelpLink {
            get {
                return ResourceManager.GetString("VistaandFwkWarning_HelpLink", resourceCulture);
            }
        }

        internal static string VistaandFwkWarning_NetInfo {
            get {
                return ResourceManager.GetString("VistaandFwkWarning_NetInfo", resourceCulture);
            }
        }

        internal static string VistaandFwkWarning_Title {
            get {
                return ResourceManager.GetString("VistaandFwkWarning_Title", resourceCulture);
            }
        }

        internal static string VistaandFwkWarning_VistaInfo {
            get {
                return ResourceManager.GetString("VistaandFwkWarning_VistaInfo", resourceCulture);
            }
        }

        internal static global::System.Drawing.Bitmap Warning {
            get {
                object obj = ResourceManager.GetObject("Warning", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }

        internal static global::System.Drawing.Bitmap WarningDisabled {
            get {
                object obj = ResourceManager.GetObject("WarningDisabled", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }

        internal static string XPandFwkWarning_FrameworkDownloadLink {
            get {
                return ResourceManager.GetString("XPandFwkWarning_FrameworkDownloadLink", resourceCulture);
            }
        }

        internal static string XPandFwkWarning_NetInfo {
            get {
                return ResourceManager.GetString("XPandFwkWarning_NetInfo", resourceCulture);
            }
        }

        internal static string XPandFwkWarning_Title {
            get {
                return ResourceManager.GetString("XPandFwkWarning_Title", resourceCulture);
            }
        }

        internal static string XPandFwkWarning_XPInfo {
            get {
                return ResourceManager.GetString("XPandFwkWarning_XPInfo", resourceCulture);
            }
        }
    }
}
