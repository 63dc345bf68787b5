/*
 * Static helpers for a Windows setup program. Initialize works out the uninstall registry path,
 * directory paths, file names and download URIs, and the IO, Registry, Process and logging helpers
 * then read those shared static values. Options holds a set of flags, and the machine-global flag
 * chooses between per-machine locations (LocalMachine, Program Files, common Start menu) and
 * per-user ones (CurrentUser, local app data). InitializeOptions must run before Initialize,
 * because every option check reads the set it creates. Directory, file and URI values must be
 * recomputed whenever the machine-global flag changes. Proxy keeps proxy settings in the current
 * user's registry hive, and CreateWebClient applies them to downloads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using System.IO.Compression;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Text;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.Globalization;
using System.Net;
using NORVOVEX.CSP.Setup.Win32AccessToken;
using NORVOVEX.CSP.Setup.Win32AccessToken.Natives;
using NORVOVEX.CSP.Setup.Views;

namespace NORVOVEX.CSP.Setup
{
    /// <summary>
    /// Shared state for the whole setup process. Every member is static, so the nested classes'
    /// values are set once by the Initialize methods and read everywhere afterwards.
    /// </summary>
    public static class Utils
    {
        public const string CompanyName = "NORVOVEX Group AB";
        public const string ApplicationSettingsCompanyName = "Consulting AB";
        public const string ApplicationName = "NORVOVEX Service Platform";
        /// <summary>
        /// Used both as the uninstall key name under the Windows Uninstall registry path and as the
        /// older Start menu folder name in OldStartMenu.
        /// </summary>
        public const string ApplicationRegistryName = "CABAS";
        /// <summary>
        /// Combined with ApplicationSettingsCompanyName to build the settings folders under local
        /// and roaming app data.
        /// </summary>
        public const string ApplicationSettingsDirectoryName = "CABAS";
        public const string WebViewRegistryName = "Microsoft EdgeWebView";
        public const string WebViewExeName = "msedgewebview2.exe";

        /// <summary>
        /// Each value becomes the process exit code through Exit, so a caller of the setup program
        /// sees, for example, 99 for CabasIsRunning and 0 for Ok.
        /// </summary>
        public enum ExitStatus
        {
            Ok = 0,
            InstallFailed = 10,
            UninstallFailed = 20,
            UpdateFailed = 30,
            BuildFailed = 40,
            UserIsNotAdministrator = 50,
            CabasIsRunning = 99
        }

        /// <summary>
        /// Caches IsUserAdministrator's answer for the rest of the process. It is null until the
        /// first call.
        /// </summary>
        private static bool? _isAdmin = null;

        /// <summary>
        /// Exit code used by the parameterless Exit. Initialize resets it to Ok, so a status set
        /// earlier is overwritten.
        /// </summary>
        public static ExitStatus ProcessExitStatus { get; set; }
        
        /// <summary>
        /// The order of steps matters. The registry path comes first because IsApplicationInstalled
        /// reads CabasUninstallDirectory. Directories come before files because
        /// ClickOnceSettingsXML is built from RoamingApplicationDataRoot. Files come before the log
        /// size check because LogFile is set there, and URIs come last because SetupManifest needs
        /// SetupManifestName.
        /// </summary>
        public static void Initialize()
        {
            ProcessExitStatus = ExitStatus.Ok;

            Registry.InitializeRegistry();

            Directories.InitializeDirectories(Options.MachineGlobalSetup);

            Files.InitializeFiles();
            Uris.InitializeUris();

            // remove logfile if too large
            if (IO.FileSize(Files.LogFile) > Options.LogFileMaxSize)
                IO.DeleteFile(Files.LogFile);

            // Fallback (should never be needed)
            if ((!Options.MachineGlobalSetup) && (!IsApplicationInstalled()))
            {
                // A per-user run that finds no installation retries as machine-global.
                // Registry.GetValue then reads LocalMachine instead of CurrentUser, and the
                // directories point to Program Files.
                Options.AddOption(Options.SetupOption.MachineGlobal);

                // Directory, file and URI values depend on the flag, so all three are rebuilt
                // after it changes. Without this, the second IsApplicationInstalled check would
                // still look for the executables at the per-user locations.
                Directories.InitializeDirectories(Options.MachineGlobalSetup);

                Files.InitializeFiles();
                Uris.InitializeUris();

                if (!IsApplicationInstalled())
                {
                    // No installation was found in either hive, so the flag is dropped and the
                    // per-user paths are rebuilt. The process then continues as it started.
                    Options.RemoveOption(Options.SetupOption.MachineGlobal);

                    Directories.InitializeDirectories(Options.MachineGlobalSetup);

                    Files.InitializeFiles();
                    Uris.InitializeUris();
                }
            }

            // Any failure reading the NoCloud flag leaves the option unset.
            try
            {
                // The value is read from LocalMachine or CurrentUser depending on the current
                // flag. Only the exact string "1" turns the option on; "0", "true" or a missing
                // value leave it off.
                var data = Registry.GetValue(Registry.CabasUninstallDirectory, Registry.Keys.NoCloud);
                if (data != null && data.Equals("1"))
                    Options.AddOption(Options.SetupOption.NoCloud);
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// Only enabled Administrators entries in the process token count. If there is none and the
        /// token's elevation type is Limited, the linked token is checked instead. Any exception is
        /// logged and counts as not elevated, and that false is cached like a real answer.
        /// </summary>
        public static bool IsUserAdministrator()
        {
            var isElevated = false;

            // Once cached, the answer is never recomputed, so a later change in the token's state
            // has no effect within this process.
            if (_isAdmin.HasValue)
                return _isAdmin.Value;

            try
            {
                using (var accessToken = AccessToken.OpenCurrentProcessToken(TokenAccessLevels.Query))
                {
                    if (IsAdministrator(accessToken)) // Full admin
                    {
                        isElevated = true;
                    }
                    else if (accessToken.GetElevationType() == TokenElevationType.Limited) // UAC really elevated
                    {
                        using (var linkedToken = accessToken.GetLinkedToken())
                        {
                            isElevated = IsAdministrator(linkedToken);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log(ex);
                isElevated = false;
            }

            _isAdmin = isElevated;

            return isElevated;
        }

        /// <summary>
        /// Compares each group's SID with the well-known built-in Administrators SID. Entries
        /// without SE_GROUP_ENABLED, for example deny-only ones, do not match even when the SID is
        /// equal.
        /// </summary>
        private static bool IsAdministrator(AccessToken accessToken)
        {
            SecurityIdentifier administratorsSid = SecurityIdentifier.FromWellKnown(WellKnownSidType.WinBuiltinAdministratorsSid);
            foreach (var group in accessToken.EnumerateGroups())
            {
                if (group.Attributes.HasFlag(GroupSidAttributes.SE_GROUP_ENABLED) && (group.Sid == administratorsSid))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Two conditions must both hold: the uninstall key in the active hive has a non-blank
        /// InstallLocation, and at least one of the listed executables exists under it. The
        /// &amp;&amp; skips the file check when the registry value is missing.
        /// </summary>
        public static bool IsApplicationInstalled()
        {
            // Registry.GetValue returns null when the key or the value is missing.
            var exist = !string.IsNullOrWhiteSpace(Registry.GetValue(Registry.CabasUninstallDirectory, Registry.Keys.InstallLocation));
            // GetExes reads InstallLocation from the registry again for each executable. Any one
            // of the 32-bit or 64-bit executables is enough.
            exist = exist && Files.GetExes().Any(IO.FileExists);

            return exist;
        }

        /// <summary>
        /// Searches the Uninstall subtree in CurrentUser, then the 64-bit and 32-bit LocalMachine
        /// views, for a key whose name ends with applicationName and that has an InstallLocation
        /// value. With InstallLocation C:\W and DisplayVersion 120.0.1, it accepts
        /// C:\W\msedgewebview2.exe or C:\W\120.0.1\msedgewebview2.exe.
        /// </summary>
        public static bool IsWebViewInstalled(string applicationName, string exeFileName)
        {
            var info = Registry.FindKey(applicationName, Registry.UninstallDirectory, Registry.Keys.InstallLocation);
            var installedPath = info?.GetValue(Registry.Keys.InstallLocation)?.ToString();
            var installedVersion = info?.GetValue(Registry.Keys.DisplayVersion)?.ToString();

            var exist = !string.IsNullOrWhiteSpace(installedPath);
            exist = exist && (IO.FileExists(IO.Combine(installedPath, exeFileName)) || IO.FileExists(IO.Combine(installedPath, installedVersion, exeFileName)));

            return exist;
        }

        /// <summary>
        /// Compares dotted numbers part by part from the left. Installed 120.0.2210 against
        /// expected 119.0 returns true at the first part. Installed 118.5 against expected 119
        /// returns false. Installed 120.0.5 against expected 120.0 returns true once the expected
        /// parts run out. Any part that is not a number returns false.
        /// </summary>
        public static bool CheckWebViewVersion(string applicationName, string expectedVersion)
        {
            var installed = Registry.FindKey(applicationName, Registry.UninstallDirectory, Registry.Keys.InstallLocation);
            var installedVersion = installed?.GetValue(Registry.Keys.DisplayVersion)?.ToString();

            if (string.IsNullOrEmpty(installedVersion))
                return false;

            // With no required version, any installed version counts, as long as the registry has
            // a DisplayVersion.
            if (string.IsNullOrEmpty(expectedVersion))
                return true;

            var installedSub = installedVersion.Split('.');
            var expectedSub = expectedVersion.Split('.');

            for (var i = 0; i < installedSub.Length; i++)
            {
                if (i >= expectedSub.Length)
                    return true;

                // v1 is the expected part and v2 is the installed part, so v1 > v2 means the
                // installed version is older.
                if ((!int.TryParse(expectedSub[i], out var v1)) || (!int.TryParse(installedSub[i], out var v2)))
                    return false;

                if (v1 > v2)
                    return false;

                if (v1 < v2)
                    return true;
            }

            return true;
        }

        /// <summary>
        /// Uses whatever ProcessExitStatus holds at the time of the call, which is Ok unless some
        /// step set another value after Initialize.
        /// </summary>
        public static void Exit()
        {
            Exit(ProcessExitStatus);
        }

        public static void Exit(ExitStatus status)
        {
            // Environment.Exit ends the process at once with the enum's number as exit code, for
            // example 10 for InstallFailed. Code after this call does not run.
            Environment.Exit((int)status);
        }

        public static class Options
        {
            /// <summary>
            /// Flags kept in the options set. GUI and MachineGlobal can also be set by code, not
            /// only from command-line switches.
            /// </summary>
            public enum SetupOption
            {
                GUI,
                MachineGlobal,
                StateLess,
                NoCloud,
                Start64bitAfterUpdate
            }
            /// <summary>
            /// Command-line switches that Parse recognizes and AppendOptions writes back. Two of
            /// them, -nologhistory and -largeloghistory, change LogFileMaxSize instead of adding a
            /// flag.
            /// </summary>
            public const string MachineGlobalSetupOption = "-machineglobal";
            public const string StateLessSetupOption = "-stateless";
            public const string NoLogHistoryOption = "-nologhistory";
            public const string LargeLogHistoryOption = "-largeloghistory";
            public const string NoCloudOption = "-nocloud";

            /// <summary>
            /// Parse records this switch but leaves it in the argument list, and AppendOptions
            /// never prepends it.
            /// </summary>
            public const string Start64bitAfterUpdateOption = "-start64bitAfterUpdate";

            /// <summary>
            /// Null until InitializeOptions. Until then HasOption, AddOption and every flag
            /// property throw.
            /// </summary>
            static HashSet<SetupOption> _opts;

            public static void InitializeOptions()
            {
                _opts = new HashSet<SetupOption>();
                // 32 * 1024 = 32768 bytes. At startup, Initialize deletes the log file when it is
                // larger than this.
                LogFileMaxSize = 32 * 1024; // Default: Save 32k logfile
            }

            public static bool MachineGlobalSetup => HasOption(SetupOption.MachineGlobal);
            public static bool GUISetup => HasOption(SetupOption.GUI);
            public static bool NoCloud => HasOption(SetupOption.NoCloud);
            public static bool StateLessSetup => HasOption(SetupOption.StateLess);
            public static bool Start64BitAfterUpdate => HasOption(SetupOption.Start64bitAfterUpdate);
            
            /// <summary>
            /// Set by InitializeOptions and Parse only. Zero means any non-empty log file is
            /// deleted at startup, because FileSize returns more than 0.
            /// </summary>
            public static long LogFileMaxSize { get; private set; }

            /// <summary>
            /// Each pass checks every known switch. The loop repeats until a pass leaves the
            /// argument count unchanged. When both log switches appear, -largeloghistory is checked
            /// after -nologhistory in the same pass, so the size ends at 65536 rather than 0.
            /// </summary>
            public static ArgsCollection Parse(ArgsCollection args)
            {
                var res = args;

                int opts;
                do
                {
                    opts = res.Count;
                    if (res.HasOption(MachineGlobalSetupOption))
                    {
                        _opts.Add(SetupOption.MachineGlobal);
                        res = res.SkipOption(MachineGlobalSetupOption);
                    }

                    if (res.HasOption(StateLessSetupOption))
                    {
                        _opts.Add(SetupOption.StateLess);
                        res = res.SkipOption(StateLessSetupOption);
                    }
                    
                    if (res.HasOption(NoCloudOption))
                    {
                        _opts.Add(SetupOption.NoCloud);
                        res = res.SkipOption(NoCloudOption);
                    }

                    if (res.HasOption(NoLogHistoryOption))
                    {
                        LogFileMaxSize = 0;
                        res = res.SkipOption(NoLogHistoryOption);
                    }
                    if (res.HasOption(LargeLogHistoryOption))
                    {
                        LogFileMaxSize = 64 * 1024; // 64k logfile
                        res = res.SkipOption(LargeLogHistoryOption);
                    }

                    if (res.HasOption(Start64bitAfterUpdateOption))
                        _opts.Add(SetupOption.Start64bitAfterUpdate);
                } while (res.Count != opts);

                // GUI mode is chosen when nothing is left after the switches, or when the first
                // remaining argument does not start with '-'. For example, a bare file path runs
                // the GUI, while a remaining "-install" style verb does not.
                if (res.Count == 0 || res[0][0] != '-')
                    AddOption(SetupOption.GUI);

                return res;
            }

            /// <summary>
            /// Any() over the HashSet gives the same answer as Contains. Adding an option twice or
            /// removing one that is absent changes nothing.
            /// </summary>
            public static bool HasOption(SetupOption opt) => _opts.Any(x => opt == x);
            public static void AddOption(SetupOption opt) => _opts.Add(opt);
            public static void RemoveOption(SetupOption opt) => _opts.Remove(opt);

            /// <summary>
            /// Rebuilds switches from the current state so they can be passed to another process.
            /// Flags set by code, such as NoCloud read from the registry in Initialize, are passed
            /// on too. A log size of exactly 32768 adds no log switch, 0 adds -nologhistory, and
            /// anything larger adds -largeloghistory.
            /// </summary>
            public static ArgsCollection AppendOptions(ArgsCollection args)
            {
                if (MachineGlobalSetup)
                    args = args.PrependOption(MachineGlobalSetupOption);

                if (StateLessSetup)
                    args = args.PrependOption(StateLessSetupOption);

                if (LogFileMaxSize == 0)
                    args = args.PrependOption(NoLogHistoryOption);
                else
                if (LogFileMaxSize > 32 * 1024) // more than 32k logfile
                    args = args.PrependOption(LargeLogHistoryOption);

                if (NoCloud)
                    args = args.PrependOption(NoCloudOption);

                return args;
            }

            /// <summary>
            /// Machine-global and stateless setups cannot be combined. The message goes to the
            /// console and the process ends with exit code 10.
            /// </summary>
            public static void Validate()
            {
                if (MachineGlobalSetup && StateLessSetup)
                {
                    Console.WriteLine(Properties.Resources.Program_IllegalOptionCombination);
                    Exit(ExitStatus.InstallFailed);
                }
            }
        }

        public static class Proxy
        {
            /// <summary>
            /// Opened under HKEY_CURRENT_USER, so every Windows user has their own proxy settings.
            /// </summary>
            private const string SettingsRegistryPath = @"Software\NORVOVEX Group AB";

            public static string Server { get; set; }
            public static string User { get; set; }
            public static string Password { get; set; }

            /// <summary>
            /// The three properties are cleared first, so a missing key leaves them empty rather
            /// than holding values from an earlier load. The password is read only when a user name
            /// is stored.
            /// </summary>
            public static void LoadSettings()
            {
                Server = string.Empty;
                User = string.Empty;
                Password = string.Empty;
                var curUser = Microsoft.Win32.Registry.CurrentUser;
                using (var key = curUser.OpenSubKey(SettingsRegistryPath))
                {
                    if (key == null)
                        return;

                    var data = key.GetValue("ProxyServer");
                    Server = data != null ? data.ToString() : string.Empty;

                    var data2 = key.GetValue("ProxyAuthUser");
                    if (data2 != null)
                    {
                        User = data2 as string;
                        data2 = key.GetValue("ProxyAuthPassword");
                        // The stored value is DPAPI-encrypted with CurrentUser scope, so only the
                        // same Windows user can decrypt it. The decrypted bytes are read back as
                        // UTF-8, matching SaveSettings.
                        var pass = System.Security.Cryptography.ProtectedData.Unprotect((byte[])data2, null, System.Security.Cryptography.DataProtectionScope.CurrentUser);
                        Password = Encoding.UTF8.GetString(pass);
                    }
                }
            }

            /// <summary>
            /// The false argument makes a missing value no error. Any other failure, such as a
            /// missing key or no write access, is swallowed as well.
            /// </summary>
            public static void RemoveSettings()
            {
                try
                {
                    var curUser = Microsoft.Win32.Registry.CurrentUser;
                    using (var key = curUser.OpenSubKey(SettingsRegistryPath, true))
                    {
                        if (key == null)
                            return;

                        key.DeleteValue("ProxyServer", false);
                        key.DeleteValue("ProxyAuthUser", false);
                        key.DeleteValue("ProxyAuthPassword", false);
                    }
                }
                catch
                {
                    // Ignore all
                }
            }

            /// <summary>
            /// Existing values are removed first, so a field left blank removes its stored value
            /// instead of keeping the old one.
            /// </summary>
            public static void SaveSettings()
            {
                RemoveSettings();

                var curUser = Microsoft.Win32.Registry.CurrentUser;
                using (var key = curUser.CreateSubKey(SettingsRegistryPath))
                {
                    if (key == null)
                        return;

                    if (!string.IsNullOrWhiteSpace(Server))
                        key.SetValue("ProxyServer", Server.Trim());

                    // The password is stored only together with a user name, and both are trimmed.
                    // It is encoded as UTF-8 and DPAPI-protected before being written as a binary
                    // value.
                    if (!string.IsNullOrWhiteSpace(User))
                    {
                        key.SetValue("ProxyAuthUser", User.Trim(), RegistryValueKind.String);

                        var pass = Encoding.UTF8.GetBytes(Password.Trim());
                        pass = System.Security.Cryptography.ProtectedData.Protect(pass, null, System.Security.Cryptography.DataProtectionScope.CurrentUser);

                        key.SetValue("ProxyAuthPassword", pass, RegistryValueKind.Binary);
                    }
                }
            }
        }

        public static class Directories
        {
            /// <summary>
            /// Known-folder GUIDs for SHGetKnownFolderPath, which is needed because
            /// Environment.SpecialFolder has no entry for the Downloads folders.
            /// </summary>
            private class KnownFolder
            {
                public static Guid Downloads = new Guid("374DE290-123F-4565-9164-39C4925E467B");
                public static Guid PublicDownloads = new Guid("3D644C9B-1FB8-4F30-9B45-F670235F79C0");
            }

            /// <summary>
            /// Flag values passed as dwFlags to SHGetKnownFolderPath. Only DontVerify is used here,
            /// which returns the path without checking that the folder exists.
            /// </summary>
            [Flags]
            private enum KnownFolderFlags : uint
            {
                SimpleIDList = 0x00000100,
                NotParentRelative = 0x00000200,
                DefaultPath = 0x00000400,
                Init = 0x00000800,
                NoAlias = 0x00001000,
                DontUnexpand = 0x00002000,
                DontVerify = 0x00004000,
                Create = 0x00008000,
                NoAppcontainerRedirection = 0x00010000,
                AliasOnly = 0x80000000
            }

            public static string LocalApplicationDataRoot { get; private set; }

            public static string LocalApplicationData { get; private set; }
            public static string RoamingApplicationDataRoot { get; private set; }

            public static string RoamingApplicationData { get; private set; }
            /// <summary>
            /// Ends in an "Application" folder under Program Files (x86) for machine-global setups,
            /// or under local app data for per-user setups.
            /// </summary>
            public static string DefaultInstallDirectory { get; private set; }

            public static string DownloadsDirectory { get; private set; }

            public static string UserData { get; private set; }

            public static string StartMenu { get; private set; }

            /// <summary>
            /// The Start menu folder named by ApplicationRegistryName, kept alongside the current
            /// one named by ApplicationName.
            /// </summary>
            public static string OldStartMenu { get; private set; }

            public static string Desktop { get; private set; }

            /// <summary>
            /// Recomputes every path on each call. The app-data paths and UserData do not depend on
            /// machineGlobalSetup; the install, Downloads, Start menu and Desktop paths switch
            /// between common and per-user locations.
            /// </summary>
            public static void InitializeDirectories(bool machineGlobalSetup)
            {
                LocalApplicationDataRoot = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                LocalApplicationData = IO.Combine(LocalApplicationDataRoot, ApplicationSettingsCompanyName, ApplicationSettingsDirectoryName);
                RoamingApplicationDataRoot = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                RoamingApplicationData = IO.Combine(RoamingApplicationDataRoot, ApplicationSettingsCompanyName, ApplicationSettingsDirectoryName);
                UserData = IO.Combine(RoamingApplicationData, "UserData");
                DefaultInstallDirectory = (machineGlobalSetup) ? IO.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), CompanyName, ApplicationName, "Application")
                                                               : IO.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), CompanyName, ApplicationName, "Application");
                DownloadsDirectory = (machineGlobalSetup) ? GetPath(KnownFolder.PublicDownloads, KnownFolderFlags.DontVerify, false) : GetPath(KnownFolder.Downloads, KnownFolderFlags.DontVerify, false);
                StartMenu = (machineGlobalSetup) ? IO.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonStartMenu), ApplicationName)
                                                : IO.Combine(Environment.GetFolderPath(Environment.SpecialFolder.StartMenu), ApplicationName);
                OldStartMenu = (machineGlobalSetup) ? IO.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonStartMenu), ApplicationRegistryName)
                                                : IO.Combine(Environment.GetFolderPath(Environment.SpecialFolder.StartMenu), ApplicationRegistryName);
                Desktop = (machineGlobalSetup) ? Environment.GetFolderPath(Environment.SpecialFolder.CommonDesktopDirectory) : Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
            }

            /// <summary>
            /// Read from the registry on every call rather than cached. Returns null when the
            /// uninstall key or value is missing, and uses the hive chosen by the machine-global
            /// flag.
            /// </summary>
            public static string GetInstallationDirectory()
            {
                return Registry.GetValue(Registry.CabasUninstallDirectory, Registry.Keys.InstallLocation);
            }

            /// <summary>
            /// Shell API that returns a known folder's path as a string allocated with CoTaskMem,
            /// which the caller must free.
            /// </summary>
            [DllImport("Shell32.dll")]
            private static extern int SHGetKnownFolderPath([MarshalAs(UnmanagedType.LPStruct)] Guid rfid, uint dwFlags, IntPtr hToken, out IntPtr ppszPath); // API call

            private static string GetPath(Guid knownFolderGuid, KnownFolderFlags flags, bool defaultUser)
            {
                // An hToken of -1 asks for the default user's folder and 0 asks for the current
                // user's. A non-negative HRESULT means success.
                var hr = SHGetKnownFolderPath(knownFolderGuid, (uint)flags, new IntPtr(defaultUser ? -1 : 0), out var pPath);
                if (hr >= 0)
                {
                    var path = Marshal.PtrToStringUni(pPath);
                    // The native string is freed right after it is copied into a managed string.
                    Marshal.FreeCoTaskMem(pPath);
                    return path;
                }

                // The HRESULT becomes the exception's error code. Nothing catches it in
                // InitializeDirectories, so the exception propagates to its caller.
                throw new ExternalException("Unable to retrieve the known folder path. It may not be available on this system.", hr);
            }
        }

        public static class Uris
        {
            private static string _rootFallbackUri;
            private static string _rootDefaultUri;

            /// <summary>
            /// false selects the default root and true selects the fallback root. Both come from
            /// application settings in InitializeUris.
            /// </summary>
            public static string Root(bool useFallback)
            {
                if (!useFallback)
                    return _rootDefaultUri;

                return _rootFallbackUri;
            }

            /// <summary>
            /// Resolved with System.Uri rules. A root ending in "/updates/" gives
            /// ".../updates/application.manifest", but without the trailing slash the "updates"
            /// segment is replaced by the file name.
            /// </summary>
            public static string ApplicationManifest(bool useFallback) => Create(Root(useFallback), Files.ApplicationManifestName).AbsoluteUri;

            /// <summary>
            /// Always built from the fallback root, never the default one.
            /// </summary>
            public static string SetupManifest { get; private set; }
            public static Uri WebViewRuntimeInstaller => new Uri("https://go.microsoft.com/fwlink/p/?LinkId=2124703");

            /// <summary>
            /// Must run after Files.InitializeFiles because it reads SetupManifestName. The
            /// settings values must be absolute URIs, or Create throws.
            /// </summary>
            public static void InitializeUris()
            {
                _rootFallbackUri = Properties.Settings.Default.RootFallbackUri;
                _rootDefaultUri = Properties.Settings.Default.RootDefaultUri;
                SetupManifest = Create(_rootFallbackUri, Files.SetupManifestName).AbsoluteUri;
            }

            /// <summary>
            /// The base string must be an absolute URI, otherwise the Uri constructor throws
            /// UriFormatException. The relative part is resolved against it.
            /// </summary>
            public static Uri Create(string baseUri, string relativeUri)
            {
                return new Uri(new Uri(baseUri), relativeUri);
            }
        }

        public class ExeFile
        {
            public string FileName { get; set; }
            public string ShortcutName { get; set; }
            public bool Is64bit { get; set; }
        }

        public static class Files
        {
            public static string SetupManifestName { get; private set; }

            public static string ApplicationManifestName { get; private set; }

            /// <summary>
            /// Publicly settable, although InitializeFiles replaces the list on every call.
            /// </summary>
            public static List<ExeFile> ExeFiles { get; set; }

            public static string SetupName { get; private set; }

            public static string TempSetupName { get; private set; }

            public static string Suffix { get; private set; }

            public static string LogFile { get; private set; }

            public static string ClickOnceSettingsXML { get; private set; }

            public static void InitializeFiles()
            {
                SetupManifestName = "setup.manifest";
                ApplicationManifestName = "application.manifest";

                // One 32-bit and one 64-bit entry. GetExe picks between them with Is64bit, and
                // GetExes returns both.
                ExeFiles = new List<ExeFile>()
                {
                    new ExeFile { FileName = "NORVOVEX.Client.Shell.exe", ShortcutName = "NORVOVEX Service Platform.lnk" },
                    new ExeFile { FileName = "NORVOVEX.Client.Shell.x64.exe", ShortcutName = "NORVOVEX Service Platform (64bit).lnk", Is64bit = true }
                };

                SetupName = "setup.exe";
                // Gives "cabas_setup.exe" from SetupName.
                TempSetupName = "cabas_" + SetupName;
                Suffix = ".deploy";

                // The log goes into the current user's temp folder, which Path.GetTempPath
                // resolves.
                LogFile = IO.Combine(IO.GetTempDirectory(), "cspsetup.log");

                // Depends on Directories.RoamingApplicationDataRoot, so InitializeDirectories must
                // run first.
                ClickOnceSettingsXML = IO.Combine(Directories.RoamingApplicationDataRoot, ApplicationSettingsCompanyName, "CABASProd", "settings.xml");
            }

            /// <summary>
            /// Returns the 64-bit executable only when Start64bitAfterUpdate was given, and the
            /// 32-bit one otherwise. First throws if no entry matches, which cannot happen with the
            /// default two-entry list.
            /// </summary>
            public static string GetExe()
            {
                var file = ExeFiles.First(f => f.Is64bit == Options.Start64BitAfterUpdate);
                return IO.Combine(Directories.GetInstallationDirectory(), file.FileName);
            }

            /// <summary>
            /// Returns the full path of each executable under the current install location, whether
            /// or not the file exists.
            /// </summary>
            public static List<string> GetExes()
            {
                return ExeFiles.Select(f => IO.Combine(Directories.GetInstallationDirectory(), f.FileName)).ToList();
            }
        }

        public static class IO
        {
            /// <summary>
            /// Milliseconds to pause after each directory or file create or delete.
            /// </summary>
            private const int Sleep = 50;

            public static string Combine(params string[] paths) => Path.Combine(paths);

            /// <summary>
            /// A relative path is resolved against the process's current working directory. A
            /// rooted path is returned unchanged.
            /// </summary>
            public static string GetAbsolutePath(string path)
            {
                if (!Path.IsPathRooted(path))
                    return Path.GetFullPath(path);

                return path;
            }

            /// <summary>
            /// Adds a trailing directory separator (a backslash on Windows) so directory strings
            /// compare equal in DeleteDirectoryIfEmpty and GetParentDirectory, and so the paths that
            /// GetFiles returns start with the directory string.
            /// </summary>
            public static string Slashify(string directory)
            {
                if (!directory.EndsWith(Path.DirectorySeparatorChar.ToString()))
                    return directory + Path.DirectorySeparatorChar;

                return directory;
            }

            public static bool DirectoryExists(string directory) => Directory.Exists(directory);

            /// <summary>
            /// Walks up to the first existing ancestor, then creates the missing levels from the
            /// top down, pausing 50 ms after each one.
            /// </summary>
            public static void CreateDirectory(string directory)
            {
                if (DirectoryExists(directory))
                    return;
                var info = new DirectoryInfo(directory);
                var parentDirectory = info.Parent;
                if (parentDirectory != null)
                {
                    var parent = parentDirectory.FullName;
                    if (!DirectoryExists(parent))
                        CreateDirectory(parent);
                }
                Directory.CreateDirectory(directory);
                System.Threading.Thread.Sleep(Sleep);
            }

            /// <summary>
            /// Deletes the directory together with all its files and subdirectories. A missing
            /// directory is not an error.
            /// </summary>
            public static void DeleteDirectory(string directory)
            {
                if (!DirectoryExists(directory))
                    return;
                Directory.Delete(directory, true);
                System.Threading.Thread.Sleep(Sleep);
            }

            /// <summary>
            /// One trailing separator is removed first, so "C:\A\B\" gives "C:\A\" instead of
            /// "C:\A\B\". The result always ends with a separator.
            /// </summary>
            public static string GetParentDirectory(string path)
            {
                path = path.EndsWith(Path.DirectorySeparatorChar.ToString()) ? path.Substring(0, path.Length - 1) : path;
                return Slashify(Path.GetDirectoryName(path));
            }

            /// <summary>
            /// Recursive: returns every directory at every depth below path, not only its direct
            /// children.
            /// </summary>
            public static IEnumerable<string> GetDirectories(string path) => Directory.GetDirectories(path, "*", SearchOption.AllDirectories);

            public static string GetFileName(string path) => Path.GetFileName(path);

            /// <summary>
            /// Recursive, like GetDirectories. The paths are full paths starting with the directory
            /// string as given.
            /// </summary>
            public static IEnumerable<string> GetFiles(string directory) => Directory.GetFiles(directory, "*", SearchOption.AllDirectories);

            public static string GetTempDirectory() => Path.GetTempPath();

            public static void DeleteFile(string file)
            {
                if (!FileExists(file))
                    return;
                File.Delete(file);
                System.Threading.Thread.Sleep(Sleep);
            }

            /// <summary>
            /// Returns 0 for a missing file, so Initialize can compare the log size without
            /// checking that the file exists first.
            /// </summary>
            public static long FileSize(string file)
            {
                if (FileExists(file))
                    return new FileInfo(file).Length;
                return 0;
            }

            /// <summary>
            /// SHA-256 of the file's contents, read with a 128 KiB buffer and encoded as Base64.
            /// The 32-byte digest always gives a 44-character string.
            /// </summary>
            public static string GetHash(string file)
            {
                using (var sha256 = SHA256.Create())
                using (var fs = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.Read, 65536 * 2))
                    return Convert.ToBase64String(sha256.ComputeHash(fs));
            }

            /// <summary>
            /// Unlike FileSize, this throws for a missing file.
            /// </summary>
            public static long GetSize(string file) => new FileInfo(file).Length;

            public static bool FileExists(string file) => File.Exists(file);

            public static void Copy(string sourceFile, string targetFile) => Copy(sourceFile, targetFile, false);

            public static void Write(string file, string content) => File.WriteAllText(file, content);

            public static void WriteAppend(string file, string content) => File.AppendAllText(file, content);

            /// <summary>
            /// The target's parent directory is created first. Without overwrite, an existing
            /// target makes File.Copy throw.
            /// </summary>
            public static void Copy(string sourceFile, string targetFile, bool overwrite)
            {
                CreateDirectory(GetParentDirectory(targetFile));
                File.Copy(sourceFile, targetFile, overwrite);
            }

            /// <summary>
            /// The first loop only walks the path strings from directory up to parentDirectory. A
            /// directory outside parentDirectory therefore throws before anything is deleted. Paths
            /// are compared case-insensitively after Slashify.
            /// </summary>
            public static void DeleteDirectoryIfEmpty(string directory, string parentDirectory)
            {
                directory = Slashify(directory);
                parentDirectory = Slashify(parentDirectory);

                if (!DirectoryExists(parentDirectory))
                    return;

                for (var curDirectory = directory; !curDirectory.Equals(parentDirectory, StringComparison.CurrentCultureIgnoreCase); curDirectory = GetParentDirectory(curDirectory))
                {
                    if (string.IsNullOrEmpty(curDirectory))
                        throw new InvalidOperationException();
                }

                // Deletes empty levels from the bottom up and stops at the first non-empty one.
                // parentDirectory itself is never deleted. For A\B\C under A, C goes if empty,
                // then B if it has become empty. Levels that no longer exist are skipped.
                for (var curDirectory = directory; !curDirectory.Equals(parentDirectory, StringComparison.CurrentCultureIgnoreCase); curDirectory = GetParentDirectory(curDirectory))
                {
                    if (DirectoryExists(curDirectory))
                    {
                        if (Directory.GetDirectories(curDirectory).Any() || Directory.GetFiles(curDirectory).Any())
                            return;
                        else
                            DeleteDirectory(curDirectory);
                    }
                }
            }

            /// <summary>
            /// Writes a gzip file and replaces any existing target. Disposal runs innermost first,
            /// so the gzip stream writes its footer before the output file closes.
            /// </summary>
            public static void Compress(string sourceFile, string targetFile)
            {
                CreateDirectory(GetParentDirectory(targetFile));

                using (var input = new FileStream(sourceFile, FileMode.Open, FileAccess.Read, FileShare.Read, 65536 * 2))
                    using (var output = new FileStream(targetFile, FileMode.Create, FileAccess.Write, FileShare.Write, 65536 * 2))
                        using (var gzipStream = new GZipStream(output, CompressionMode.Compress))
                            input.CopyTo(gzipStream);
            }

            /// <summary>
            /// Decompresses gzip data held in memory into targetFile, replacing any existing file,
            /// after creating its parent directory.
            /// </summary>
            public static void Decompress(byte[] fileData, string targetFile)
            {
                CreateDirectory(GetParentDirectory(targetFile));

                using (var stream = new MemoryStream(fileData))
                    using (var output = new FileStream(targetFile, FileMode.Create, FileAccess.Write, FileShare.Write, 65536 * 2))
                        using (var gzip = new GZipStream(stream, CompressionMode.Decompress))
                            gzip.CopyTo(output);
            }

            /// <summary>
            /// Starts with the system default proxy using default credentials. A proxy server
            /// stored in the registry replaces it, and a stored user name sets explicit proxy
            /// credentials. If loading fails, for example while decrypting the password, the error
            /// is logged and the client is returned with whatever was applied before the failure.
            /// </summary>
            public static WebClient CreateWebClient()
            {
                var wcl = new WebClient { UseDefaultCredentials = true };
                wcl.Headers.Add("Accept", "*/*");
                wcl.Headers.Add("User-Agent", "AlsaVio");

                if (wcl.Proxy != null)
                    wcl.Proxy.Credentials = CredentialCache.DefaultCredentials;

                try
                {
                    Proxy.LoadSettings();

                    if (!string.IsNullOrWhiteSpace(Proxy.Server))
                        wcl.Proxy = new WebProxy(Proxy.Server);

                    if (wcl.Proxy == null)
                        return wcl;

                    if (!string.IsNullOrWhiteSpace(Proxy.User))
                        wcl.Proxy.Credentials = new NetworkCredential(Proxy.User, Proxy.Password);
                }
                catch (Exception ex)
                {
                    Log(ex);
                }
                
                return wcl;
            }
        }

        /// <summary>
        /// Each entry is a separator line, a local timestamp in the current culture, and the
        /// exception's full text with its stack trace. File.AppendAllText creates the log if
        /// needed, and the size limit is checked only at startup.
        /// </summary>
        public static void Log(Exception exception)
        {
            var entry = new StringBuilder();
            entry.AppendLine("---------------------------------------------------------");
            entry.AppendLine(DateTime.Now.ToString(CultureInfo.CurrentCulture));
            entry.Append(exception);

            IO.WriteAppend(Files.LogFile, entry.ToString());

            // In command-line mode the entry is also printed to the console.
            if (!Options.GUISetup)
                Console.WriteLine(entry.ToString());
        }

        /// <summary>
        /// Appends the text as given, with no separator or timestamp. It is echoed to the console
        /// only outside GUI mode.
        /// </summary>
        public static void LogAppend(string feedbackLog)
        {
            IO.WriteAppend(Files.LogFile, feedbackLog);
            if (!Options.GUISetup)
                Console.WriteLine(feedbackLog);
        }

        /// <summary>
        /// This nested class hides System.Diagnostics.Process inside Utils, which is why the
        /// methods below spell out the full type name.
        /// </summary>
        public static class Process
        {
            /// <summary>
            /// Puts arg in front of the other arguments and forwards them to the overload below.
            /// </summary>
            public static void Start(string exe, string arg, bool startMinimized = false, params string[] args)
            {
                var list = new List<string>() { arg };
                list.AddRange(args);

                Start(exe, startMinimized, list.ToArray());
            }

            /// <summary>
            /// Arguments are joined with single spaces exactly as given, so callers must quote any
            /// argument that contains spaces. The working directory is the executable's folder.
            /// Disposing the Process object does not stop the child, which keeps running without
            /// being awaited.
            /// </summary>
            public static void Start(string exe, bool startMinimized = false, params string[] args)
            {
                var style = startMinimized ? ProcessWindowStyle.Minimized : ProcessWindowStyle.Normal;
                using (var process = new System.Diagnostics.Process
                {
                    StartInfo =
                    {
                        Arguments = string.Join(" ", args),
                        FileName = exe,
                        WorkingDirectory = Path.GetDirectoryName(exe),
                        WindowStyle = style
                    }
                })
                    process.Start();
            }

            /// <summary>
            /// Puts arg in front of the other arguments and returns the exit code from the overload
            /// below.
            /// </summary>
            public static int StartAndWait(string exe, string arg, bool startMinimized = false, params string[] args)
            {
                var list = new List<string>() { arg };
                list.AddRange(args);
                return StartAndWait(exe, startMinimized, list.ToArray());
            }

            /// <summary>
            /// Builds the process the same way as Start, but blocks until the child exits and
            /// returns its exit code.
            /// </summary>
            public static int StartAndWait(string exe, bool startMinimized = false, params string[] args)
            {
                var style = startMinimized ? ProcessWindowStyle.Minimized : ProcessWindowStyle.Normal;
                using (var process = new System.Diagnostics.Process
                {
                    StartInfo =
                    {
                        Arguments = string.Join(" ", args),
                        FileName = exe,
                        WorkingDirectory = Path.GetDirectoryName(exe),
                        WindowStyle = style
                    }
                })
                {
                    process.Start();
                    process.WaitForExit();

                    return process.ExitCode;
                }
            }
        }

        /// <summary>
        /// This nested class hides Microsoft.Win32.Registry inside Utils, so the system hives are
        /// reached through the full name.
        /// </summary>
        public static class Registry
        {
            /// <summary>
            /// Value names read from and written to an uninstall registry entry, plus NoCloud,
            /// which Initialize reads to set the NoCloud option.
            /// </summary>
            public static class Keys
            {
                public const string DisplayIcon = "DisplayIcon";
                public const string DisplayName = "DisplayName";
                public const string DisplayVersion = "DisplayVersion";
                public const string Publisher = "Publisher";
                public const string UninstallString = "UninstallString";
                public const string NoModify = "NoModify";
                public const string NoRepair = "NoRepair";
                public const string InstallLocation = "InstallLocation";
                public const string NoCloud = "NoCloud";
            }

            /// <summary>
            /// Null until InitializeRegistry runs. Initialize calls that first, before anything
            /// reads it.
            /// </summary>
            public static string CabasUninstallDirectory { get; set; }

            /// <summary>
            /// The trailing backslash lets InitializeRegistry append the name directly, giving
            /// "Software\Microsoft\Windows\CurrentVersion\Uninstall\CABAS".
            /// </summary>
            public static string UninstallDirectory = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\";

            public static void InitializeRegistry()
            {
                CabasUninstallDirectory = UninstallDirectory + ApplicationRegistryName;
            }

            /// <summary>
            /// Opens each path segment in turn for reading, closing the one before. It returns null
            /// as soon as a segment is missing.
            /// </summary>
            private static RegistryKey GetKey(string key, RegistryKey baseKey)
            {
                var currentKey = baseKey;
                foreach (var k in key.Split('\\'))
                {
                    var parentKey = currentKey;
                    currentKey = currentKey.OpenSubKey(k);
                    // The base key belongs to the caller and is never closed here. The key
                    // returned at the end is left open for the caller to dispose.
                    if (parentKey != baseKey)
                        parentKey.Dispose();
                    if (currentKey == null)
                        break;
                }
                return currentKey;
            }

            /// <summary>
            /// Depth-first search below baseKey. A key matches when its full name ends with a
            /// backslash followed by key, compared case-insensitively, so "CABAS" matches
            /// "...\Uninstall\CABAS" but not "...\Uninstall\XCABAS". When withValueFor is given,
            /// the key must also have that value. The matching key is returned open.
            /// </summary>
            private static RegistryKey FindKey(string key, RegistryKey baseKey, string withValueFor = null)
            {
                if (baseKey == null)
                    return null;
                if (baseKey.Name.EndsWith(@"\" + key, StringComparison.OrdinalIgnoreCase))
                {
                    if (string.IsNullOrEmpty(withValueFor) || (baseKey.GetValue(withValueFor) != null))
                        return baseKey;
                }
                foreach (var subKey in baseKey.GetSubKeyNames())
                {
                    var currentKey = baseKey.OpenSubKey(subKey);
                    currentKey = FindKey(key, currentKey, withValueFor);
                    if (currentKey != null)
                        return currentKey;
                }
                
                return null;
            }

            private static string GetValue(string key, string name, RegistryKey baseKey)
            {
                var regKey = GetKey(key, baseKey);
                if (regKey == null)
                    return null;
                // A missing value gives null, as a missing key does.
                using (regKey)
                    return regKey.GetValue(name)?.ToString();
            }

            /// <summary>
            /// Reads from LocalMachine for machine-global setups and from CurrentUser otherwise.
            /// Returns null when the key or value is missing.
            /// </summary>
            public static string GetValue(string key, string name)
            {
                return GetValue(key, name, Options.MachineGlobalSetup ? Microsoft.Win32.Registry.LocalMachine : Microsoft.Win32.Registry.CurrentUser);
            }

            /// <summary>
            /// Searches CurrentUser first, then the 64-bit and 32-bit views of LocalMachine, and
            /// the first match wins. A hive where subKey does not exist gives a null base key, and
            /// the search moves on to the next one.
            /// </summary>
            public static RegistryKey FindKey(string key, string subKey, string withValueFor = null)
            {
                return FindKey(key, Microsoft.Win32.Registry.CurrentUser.OpenSubKey(subKey), withValueFor)
                    ?? FindKey(key, RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64).OpenSubKey(subKey), withValueFor)
                    ?? FindKey(key, RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).OpenSubKey(subKey), withValueFor);
            }

            /// <summary>
            /// Creates or opens each path segment in turn for writing, starting from the hive
            /// chosen by the machine-global flag, so missing keys along the path are created. The
            /// value's registry type follows its .NET type.
            /// </summary>
            public static void SetValue(string key, string name, object value)
            {
                var root = Options.MachineGlobalSetup ? Microsoft.Win32.Registry.LocalMachine : Microsoft.Win32.Registry.CurrentUser;

                var regKey = key.Split('\\').Aggregate(root, (current, x) => current.CreateSubKey(x));

                regKey.SetValue(name, value);
            }

            /// <summary>
            /// Intermediate segments are opened read-only, except the second-to-last, which is
            /// opened writable so the last segment can be deleted from it. For a three-part key,
            /// part 0 is read-only, part 1 is writable, and part 2 is deleted with its whole
            /// subtree. A missing segment ends the method quietly.
            /// </summary>
            public static void DeleteKey(string key)
            {
                var root = Options.MachineGlobalSetup ? Microsoft.Win32.Registry.LocalMachine : Microsoft.Win32.Registry.CurrentUser;
                var keys = key.Split('\\');
                for (var i = 0; i < keys.Length; i++)
                {
                    if (i == keys.Length - 1)
                    {
                        root.DeleteSubKeyTree(keys[i], false);
                        return;
                    }
                    root = root.OpenSubKey(keys[i], (i == (keys.Length - 2)));
                    if (root == null)
                        return;
                }
            }
        }

        /// <summary>
        /// Shows one view at a time inside a single container control. InitializeNavigator must be
        /// called before Goto.
        /// </summary>
        public static class Navigator
        {
            private static Control _container;

            public static void InitializeNavigator(Control container)
            {
                _container = container;
            }

            /// <summary>
            /// Creates a new view of type T, replaces the container's children with it, docks it to
            /// fill the container, and then passes it to run. The view is therefore already visible
            /// when run configures it.
            /// </summary>
            public static void Goto<T>(Action<T> run) where T : Views.View , new()
            {
                var t = new T();

                _container.Controls.Clear();
                _container.Controls.Add(t);
                t.Dock = DockStyle.Fill;

                run(t);
            }
        }
    }
}
