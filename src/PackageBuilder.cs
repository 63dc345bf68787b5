/*
 * Builds an update package from one or more input directories. The running setup executable is
 * copied into the output directory with a manifest of its hash and size. Then every file in the
 * input directories is compressed into a version-named application folder, and a second manifest
 * lists each file's name, hash and compressed size. The arguments are the version, the WebView
 * version, any number of input directories, and the output directory last.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Xml.Linq;
using static NORVOVEX.CSP.Setup.Utils;

namespace NORVOVEX.CSP.Setup
{
    public class PackageBuilder
    {
        /// <summary>
        /// Returns early, after a console message, when there are too few arguments, an input
        /// directory is missing or no application version can be read; an output directory that
        /// already exists is deleted rather than reused.
        /// </summary>
        public void Execute(ArgsCollection args)
        {
            if (args.Count < 4)
            {
                Console.WriteLine("Valid options are setup.exe build <version> <webView_Version> <input_dir> ... <output_dir>");
                return;
            }

            // Dots become underscores so the version can name a folder, e.g. 1.2.3 gives the
            // folder 1_2_3_application\.
            var version = args[0].Replace('.', '_');
            var webViewVersion = args[1];
            var inputDirs = new List<string>();
            // Every argument after the two versions and before the last is an input directory;
            // with exactly four arguments only index 2 is one.
            for (var i = 2; i < args.Count - 1; i++)
            {
                // This normalized string is kept, and its length is later cut from each listed
                // file path to name the file relative to this directory.
                var arg = IO.Slashify(IO.GetAbsolutePath(args[i]));
                if (!IO.DirectoryExists(arg))
                {
                    Console.WriteLine("Cannot find <input_dir>: {0}", arg);
                    return;
                }
                inputDirs.Add(arg);
            }

            string outputDir = IO.GetAbsolutePath(args[args.Count - 1]);
            outputDir = IO.Slashify(outputDir);
            
            Console.WriteLine("Version: " + version);
            Console.WriteLine("WebView Version: " + webViewVersion);
            Console.WriteLine("Directory targets:");
            Console.WriteLine("\t<input_dirs>: {0}", String.Join(";", inputDirs));
            Console.WriteLine("\t<output_dir>: {0}", outputDir);

            if (IO.DirectoryExists(outputDir))
            {
                Console.WriteLine("<output_dir>: {0} already exists!", outputDir);
                IO.DeleteDirectory(outputDir);
            }

            Console.WriteLine("Building package, please wait...");

            // setup.exe

            string setupPath = Assembly.GetExecutingAssembly().Location;
            string setupName = Path.GetFileName(setupPath);
            IO.Copy(setupPath, IO.Combine(outputDir, setupName));

            var setupManifest = new XElement("SetupManifest",
                new XElement("WebViewVersion", webViewVersion),
                new XElement("Name", setupName),
                new XElement("Hash", IO.GetHash(setupPath)),
                new XElement("Size", IO.GetSize(setupPath)));
            setupManifest.Save(IO.Combine(outputDir, Files.SetupManifestName), SaveOptions.DisableFormatting);

            // app.exe

            var appVersion = "";
            // The directories are searched in order, and within each the Files.ExeFiles entries; a
            // missing file or a null FileVersion throws and is skipped, and the first nonempty
            // trimmed version ends both loops.
            foreach (var inputDir in inputDirs)
            {
                foreach (var exe in Files.ExeFiles)
                {
                    try
                    {
                        appVersion = FileVersionInfo.GetVersionInfo(IO.Combine(inputDir, exe.FileName)).FileVersion.Trim();

                        if (appVersion.Length > 0)
                            break;
                    }
                    catch
                    {
                        // ignored
                    }
                }

                if (appVersion.Length > 0)
                    break;
            }
            
            if (appVersion.Length == 0)
            {
                Console.WriteLine("Cannot find application version.");
                return;
            }
            
            var appDirName = $"{version}_application\\";
            var applicationDir = IO.Combine(outputDir, appDirName);

            var appManifest = new XElement("ApplicationManifest");
            appManifest.Add(new XElement("Version", appVersion));
            appManifest.Add(new XElement("Directory", appDirName));
            appManifest.Add(new XElement("Files"));
            var fileManifestParts = new ConcurrentBag<XElement>();

            // The setup is copied into the first input directory, overwriting any copy, before the
            // files are listed, so it is compressed into the application folder as well.
            var targetFile = IO.Combine(inputDirs.First(), Files.SetupName);
            IO.Copy(setupPath, targetFile, true);

            var filesToZip = new List<FileWithDirectoryLength>();
            foreach (var inputDir in inputDirs)
            {
                // Each file keeps the prefix length of its own directory, so a relative name found
                // in two directories maps to one target path and manifest name.
                filesToZip.AddRange(IO.GetFiles(inputDir).Select(f => new FileWithDirectoryLength { FileName = f, DirectoryLength = inputDir.Length}));
            }
            
            // Compression runs in parallel, and results are collected in a ConcurrentBag, so they
            // arrive in no fixed order.
            Parallel.ForEach(filesToZip, sourceFile =>
            {
                // For example, a stored directory of C:\in\ (6 characters) and the file
                // C:\in\bin\a.dll give the name bin\a.dll.
                string name = sourceFile.FileName.Remove(0, sourceFile.DirectoryLength);
                string targetPath = IO.Combine(applicationDir, name) + Files.Suffix;
                IO.Compress(sourceFile.FileName, targetPath);

                // The hash is taken from the uncompressed source, but the size from the compressed
                // output.
                string fileHash = IO.GetHash(sourceFile.FileName);
                long fileSize = IO.GetSize(targetPath);

                fileManifestParts.Add(new XElement("File",
                    new XElement("Name", name),
                    new XElement("Hash", fileHash),
                    new XElement("Size", fileSize)));
            });

            // sort elements by value
            appManifest.Element("Files")?.Add(fileManifestParts.OrderBy(e => e.Element("Name")?.Value));
            // Since the File elements were ordered by Name just above, the saved manifest does not
            // depend on the order in which the parallel work finished.
            appManifest.Save(IO.Combine(outputDir, Files.ApplicationManifestName), SaveOptions.DisableFormatting);

            Console.WriteLine("Package done.");
        }
    }

    /// <summary>
    /// Pairs a full source path with the length of the directory prefix to strip from it.
    /// </summary>
    internal class FileWithDirectoryLength
    {
        internal string FileName;
        internal int DirectoryLength;
    }
}
