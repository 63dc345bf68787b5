/*
 * Base for the install, repair and update tasks. DeployApplication reads a remote XML manifest,
 * hashes existing local files in parallel, downloads only the files whose hash differs across
 * three size-balanced buckets, checks each download's hash, deletes local files the manifest does
 * not list, and returns the manifest version. Worker threads share the byte counters and the site
 * flag, and update them through Interlocked. One failed download from the main site switches every
 * later download to the fallback site. Subclasses then call RegisterApplication and
 * CreateShortcuts with that version, or call RemoveApplication to undo an install.
 */
using System;
using NORVOVEX.CSP.Setup.Properties;
using NORVOVEX.CSP.Setup.vbAccelerator;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml.Linq;
using System.Collections.Concurrent;

namespace NORVOVEX.CSP.Setup.Tasks
{
    public abstract class DeployTask : Task
    {
        /// <summary>
        /// Bytes counted as done. It starts as the total size of files whose local hash already
        /// matches and grows as each downloaded file passes its hash check.
        /// </summary>
        private long _completedBytes;
        private long _totalBytes;
        private int _previousPercentage;
        /// <summary>
        /// 0 selects the main site and 1 the fallback. It is an int so that bucket threads can set
        /// it with Interlocked.Exchange. Once set, it stays 1 until the next DeployApplication call
        /// resets it.
        /// </summary>
        private int _useFallbackDownloadSite;
        /// <summary>
        /// Used here only for the manifest download; each bucket downloads files with its own
        /// client.
        /// </summary>
        private WebClient _client;

        /// <summary>
        /// Passed to ReportProgress with every download progress update; InstallTask sets it to
        /// true.
        /// </summary>
        protected bool CanCancelDeploy { get; set; }

        [DllImport("Shell32.dll")]
        private static extern int SHChangeNotify(int eventId, int flags, IntPtr item1, IntPtr item2);


        private static string _version;
        /// <summary>
        /// Fetched lazily and cached. A null result is not cached, so a manifest without a Version
        /// element is fetched again on the next access.
        /// </summary>
        public static string Version => _version ?? (_version = GetVersion());

        private static string GetVersion() {
            var client = Utils.IO.CreateWebClient();
            var uri = new Uri(Utils.Uris.ApplicationManifest(true));
            return XElement.Parse(client.DownloadString(uri)).Element("Version")?.Value;
        }


        protected string DeployApplication(string targetDirectory) {
            _completedBytes = 0;
            _totalBytes = 0;
            _useFallbackDownloadSite = Utils.Options.NoCloud ? 1 : 0; // off == main cloud site
            _client = Utils.IO.CreateWebClient();
            // The normalized directory builds every target path and is later used as the prefix
            // length cut from GetFiles paths to compare them with manifest names.
            targetDirectory = Utils.IO.Slashify(targetDirectory);

            ReportProgress(Resources.DeployTask_DeployApplication_DownloadingFileList, true);
            var uri = new Uri(Utils.Uris.ApplicationManifest(true));
            var manifest = XElement.Parse(_client.DownloadString(uri));
            var version = manifest.Element("Version")?.Value;
            var appDir = manifest.Element("Directory")?.Value;
            // A missing Size parses as "0", so that file adds nothing to the progress totals.
            var files = manifest.Element("Files")?.Elements("File")
                .Select(file => new FileInfo {
                    Name = file.Element("Name")?.Value,
                    Hash = file.Element("Hash")?.Value,
                    Size = long.Parse(file.Element("Size")?.Value ?? "0")
                }).ToList();

            // Only files present on disk get a LocalHash. Missing files keep the "?" default from
            // FileInfo and so compare as changed.
            Parallel.ForEach(files, file => {
                var target = Utils.IO.Combine(targetDirectory, file.Name);
                if (File.Exists(target))
                    file.LocalHash = Utils.IO.GetHash(target);
            });

            // The running-program check happens only when an installed copy would actually have
            // files overwritten.
            if (Utils.IsApplicationInstalled() && files.Any(f => f.Hash != f.LocalHash))
                VerifyCabasIsNotRunning();

            // Example: sizes of 10, 5 and 5 MB with one 5 MB file unchanged give a total of 20 MB,
            // 5 MB already done, and 25% done before any download.
            _totalBytes = files.Sum(x => x.Size);
            _completedBytes = files.Where(f => f.Hash == f.LocalHash).Sum(x => x.Size);
            // -1 never matches a computed percentage, so the first update is always reported.
            _previousPercentage = -1;
            
            // Each bucket owns a WebClient, so three downloads run at once, one per bucket.
            var batchBuckets = FileBatchBucket.CreateSomewhatEvenBatchBucketsFromFiles(3, 
                files.Where(f => f.Hash != f.LocalHash));

            var po = new ParallelOptions() {
                CancellationToken = CancellationTokenSource.Token
            };
            
            Parallel.ForEach(batchBuckets, po, bucket =>
            {
                // A bucket not yet started does nothing after cancellation.
                if (po.CancellationToken.IsCancellationRequested) return;
                
                foreach (var file in bucket.Files) {
                    Exception ex = null;
                    var target = Utils.IO.Combine(targetDirectory, file.Name);
                    Utils.IO.CreateDirectory(Utils.IO.GetParentDirectory(target));
                    // The site is read before the attempt. If it was the main site, the failure
                    // switches the shared flag and the file is retried once from the fallback. If
                    // it was already the fallback, or the retry fails, the error is kept.
                    var triedSite = _useFallbackDownloadSite;

                    try {
                        DownloadFile(bucket.WebClient, appDir, file.Name, target);
                    } catch (Exception e) {
                        try {
                            if (triedSite == 0) {
                                Interlocked.Exchange(ref _useFallbackDownloadSite, 1);
                                DownloadFile(bucket.WebClient, appDir, file.Name, target);
                            }
                            else 
                                ex = e;
                        } catch (Exception x) {
                            ex = x;
                        }
                    }
                    // Cancellation is checked after each file and ends this bucket quietly,
                    // without raising the download error.
                    if (po.CancellationToken.IsCancellationRequested)
                        return;

                    // An exception here ends Parallel.ForEach, which rethrows it wrapped in an
                    // AggregateException to the caller.
                    if (ex != null)
                        throw new Exception(Resources.DeployTask_DeployApplication_ErrorDownloadingFile, ex);
                    if (file.Hash != Utils.IO.GetHash(target))
                        throw new Exception(
                            string.Format(Resources.DeployTask_DeployApplication__FileSignatureFailure, file.Name));

                    // Progress advances only for a file whose hash matched.
                    Interlocked.Add(ref _completedBytes, file.Size);
                    UpdateDownloadProgress();
                }
            });

            // A cancelled deploy returns null and skips removing extra files.
            if (po.CancellationToken.IsCancellationRequested)
                return null;

            // Cuts the directory prefix from each path found under the target and deletes the file
            // if no manifest name matches case-insensitively. Files left from older versions are
            // removed this way.
            Parallel.ForEach(Utils.IO.GetFiles(targetDirectory).Where(x => !files.Any(y => y.Name.Equals(x.Substring(targetDirectory.Length), StringComparison.CurrentCultureIgnoreCase))), Utils.IO.DeleteFile);
            return version;
        }

        private void DownloadFile(WebClient webClient, string appDir, string fileBasename, string targetFile) {
            // Reads the shared flag at call time, so a switch made by one bucket also affects the
            // next downloads of the other buckets. The downloaded bytes are decompressed straight
            // into the target file.
            var uri = Utils.Uris.Create(Utils.Uris.Root(_useFallbackDownloadSite != 0), appDir + fileBasename + Utils.Files.Suffix);
            Utils.IO.Decompress(webClient.DownloadData(uri), targetFile);
        }

        protected void RegisterApplication(string targetDirectory, string version) {
            if (Utils.Options.StateLessSetup)
                return;

            // Reports 100% with cancel disabled, and reports whether the fallback site was used.
            ReportProgress(Resources.DeployTask_RegisterApplication_UpdatingWindowsRegistry, 100, false, _useFallbackDownloadSite != 0);

            var setupExe = Utils.IO.Combine(targetDirectory, Utils.Files.SetupName);
            Utils.Registry.SetValue(Utils.Registry.CabasUninstallDirectory, Utils.Registry.Keys.DisplayIcon, setupExe);
            Utils.Registry.SetValue(Utils.Registry.CabasUninstallDirectory, Utils.Registry.Keys.DisplayName, Utils.ApplicationName);
            Utils.Registry.SetValue(Utils.Registry.CabasUninstallDirectory, Utils.Registry.Keys.DisplayVersion, version);
            Utils.Registry.SetValue(Utils.Registry.CabasUninstallDirectory, Utils.Registry.Keys.Publisher, Utils.CompanyName);
            // Example: for a per-user, non-GUI setup this writes the quoted setup path, an empty
            // option and "-uninstall". A GUI setup gets plain "uninstall", and a machine-global
            // setup inserts its option before it.
            Utils.Registry.SetValue(Utils.Registry.CabasUninstallDirectory, Utils.Registry.Keys.UninstallString, string
                .Format("\"{0}\" {1} {2}", setupExe, Utils.Options.MachineGlobalSetup ? Utils.Options.MachineGlobalSetupOption : "",
                    (Utils.Options.GUISetup ? "" : "-") + "uninstall"));
            
            // without these, the windows new action center still shows a "change, repair" link in the UI - aliasing the bad UX  
            Utils.Registry.SetValue(Utils.Registry.CabasUninstallDirectory, Utils.Registry.Keys.NoModify, 1);
            Utils.Registry.SetValue(Utils.Registry.CabasUninstallDirectory, Utils.Registry.Keys.NoRepair, 1);
            Utils.Registry.SetValue(Utils.Registry.CabasUninstallDirectory, Utils.Registry.Keys.NoCloud, Utils.Options.NoCloud ? 1 : 0);
            Utils.Registry.SetValue(Utils.Registry.CabasUninstallDirectory, Utils.Registry.Keys.InstallLocation, targetDirectory);
        }

        /// <summary>
        /// Does nothing unless the application is registered as installed. It removes the registry
        /// entry, both start-menu folders, the desktop shortcuts, the install directory and
        /// optionally user data. Per-user application data is removed only for a non-machine-global
        /// setup.
        /// </summary>
        protected void RemoveApplication(string installationDirectory, bool removeUserData) {
            if (!Utils.IsApplicationInstalled())
                return;

            Utils.Registry.DeleteKey(Utils.Registry.CabasUninstallDirectory);
            Utils.IO.DeleteDirectory(Utils.Directories.StartMenu);
            Utils.IO.DeleteDirectory(Utils.Directories.OldStartMenu);

            Utils.Files.ExeFiles.ForEach(e =>
                Utils.IO.DeleteFile(Utils.IO.Combine(Utils.Directories.Desktop, e.ShortcutName)));

            Utils.IO.DeleteDirectory(installationDirectory);

            if (removeUserData)
                Utils.IO.DeleteDirectory(Utils.Directories.UserData);

            if (!Utils.Options.MachineGlobalSetup) {
                Utils.IO.DeleteDirectory(Utils.Directories.LocalApplicationData);
                if (removeUserData)
                    Utils.IO.DeleteDirectory(Utils.Directories.RoamingApplicationData);

                Utils.IO.DeleteDirectoryIfEmpty(Utils.Directories.LocalApplicationData, Utils.Directories.LocalApplicationDataRoot);
                if (removeUserData)
                    Utils.IO.DeleteDirectoryIfEmpty(Utils.Directories.RoamingApplicationData, Utils.Directories.RoamingApplicationDataRoot);
            }

            // Notifies the Windows shell once, after all the deletions, that items changed.
            SHChangeNotify(0x8000000, 0x1000, IntPtr.Zero, IntPtr.Zero);
        }

        private void UpdateDownloadProgress() {
            // Example: 5,242,880 of 20,971,520 bytes shows "5" of "20" MB, rounded to one decimal,
            // and 25%.
            var completed = Math.Round(_completedBytes / (double) (1024 * 1024), 1);
            var total = Math.Round(_totalBytes / (double) (1024 * 1024), 1);
            var text = string.Format(Resources.DeployTask_DownloadProgressChanged, completed, total);
            var percentage = (int) Math.Round((double) _completedBytes / _totalBytes * 100);
            // Only a change in the rounded percentage is reported, which keeps per-file updates
            // from repeating the same value.
            if (_previousPercentage == percentage)
                return;
            
            Interlocked.Exchange(ref _previousPercentage, percentage);
            ReportProgress(text, percentage, CanCancelDeploy, _useFallbackDownloadSite != 0);
        }

        protected void VerifyCabasIsNotRunning() {
            var firstTime = true;
            var exes = Utils.Files.GetExes();
            // Polls until no process has a main module path equal to one of the setup's
            // executables.
            while (true) {
                var cabasIsRunning = false;
                foreach (var process in Process.GetProcesses()) {
                    // this typically fails when you don't have elevated process rights
                    // which we can't, and in that case we have another valid reason 
                    // for not being allowed to ask for further elevated processes
                    try {
                        if (process.MainModule != null &&
                            exes.Any(e => e.Equals(process.MainModule.FileName, StringComparison.CurrentCultureIgnoreCase))) {
                            cabasIsRunning = true;
                            break;
                        }
                    } catch {
                        // ignored
                    }
                }

                if (!cabasIsRunning)
                    return;
                
                // The first detection only waits 500 ms and checks again. Later detections ask the
                // GUI user to retry or cancel, where cancel exits. A non-GUI setup exits at once
                // with the CabasIsRunning status.
                if (firstTime) {
                    firstTime = false;
                    Thread.Sleep(500);
                } else if (Utils.Options.GUISetup) {
                    if (MessageBox.Show(string.Format(Resources.DeployTask_VerifyCabasIsNotRunning_DemandRetry, Utils.ApplicationName), "",
                            MessageBoxButtons.RetryCancel) == DialogResult.Cancel)
                        Utils.Exit();
                }
                else {
                    Utils.ProcessExitStatus = Utils.ExitStatus.CabasIsRunning;
                    Utils.Exit();
                }
            }
        }

        protected void CreateShortcuts(string targetDirectory, bool createDesktopShortcut) {
            if (Utils.Options.StateLessSetup)
                return;

            // Existing start-menu folders are always cleared. Existing desktop shortcuts are
            // replaced only when a desktop shortcut is requested; otherwise they are left as they
            // are.
            Utils.IO.DeleteDirectory(Utils.Directories.OldStartMenu);
            Utils.IO.DeleteDirectory(Utils.Directories.StartMenu);

            if (createDesktopShortcut)
                Utils.Files.ExeFiles.ForEach(e =>
                    Utils.IO.DeleteFile(Utils.IO.Combine(Utils.Directories.Desktop, e.ShortcutName)));

            var shortCutsToCreate = new List<string> { Utils.Directories.StartMenu };
            if (createDesktopShortcut)
                shortCutsToCreate.Add(Utils.Directories.Desktop);

            // Creates one shell link per executable in each location, with the install directory
            // as the working directory.
            foreach (var shortCutTarget in shortCutsToCreate) {
                Utils.IO.CreateDirectory(shortCutTarget);
                foreach (var file in Utils.Files.ExeFiles) {
                    using (var shellLink = new ShellLink()) {
                        var targetExe = Utils.IO.Combine(targetDirectory, file.FileName);
                        shellLink.Target = targetExe;
                        shellLink.WorkingDirectory = targetDirectory;
                        shellLink.Save(Utils.IO.Combine(shortCutTarget, file.ShortcutName));
                    }
                }
            }
            
            SHChangeNotify(0x8000000, 0x1000, IntPtr.Zero, IntPtr.Zero);
        }
    }
    
    /// <summary>
    /// Declared in this namespace, so it takes precedence over System.IO.FileInfo in these files.
    /// </summary>
    class FileInfo
    {
        internal string Name { get; set; }
        internal string Hash { get; set; }
        internal long Size { get; set; }
        internal string LocalHash { get; set; } = "?";
    }

    class FileBatchBucket
    {
        internal long BucketFileSize { get; set; }
        internal List<FileInfo> Files = new List<FileInfo>();
        /// <summary>
        /// One client per bucket, so parallel workers never share a WebClient.
        /// </summary>
        internal WebClient WebClient = Utils.IO.CreateWebClient();

        /// <summary>
        /// Greedy balancing that places the largest files first, each into the currently lightest
        /// bucket. Example: sizes 8, 5, 4 and 3 across three buckets give 8 to the first bucket, 5
        /// to the second, 4 to the third, then 3 to the third (lightest at 4), for totals of 8, 5
        /// and 7. With no files, it returns empty buckets.
        /// </summary>
        internal static List<FileBatchBucket> CreateSomewhatEvenBatchBucketsFromFiles(int numberOfBuckets,
            IEnumerable<FileInfo> files)
        {
            var list = new List<FileBatchBucket>(numberOfBuckets);
            for (var i = 0; i < numberOfBuckets; i++)
                list.Add(new FileBatchBucket());
            foreach (var f in files.OrderByDescending(f => f.Size)) {
                // OrderBy is stable, so among buckets of equal size the earliest one receives the
                // file.
                var listItem = list.OrderBy(b => b.BucketFileSize).First();
                listItem.Files.Add(f);
                listItem.BucketFileSize += f.Size;
            }

            return list;
        }
    }
}
