/*
 * Entry point of the setup program. It installs process-wide handlers for unhandled exceptions and
 * for loading assemblies from embedded resources, then parses the options. After that it runs
 * either the windowed shell or the command-line setup, and calls Utils.Exit at the end.
 */
using System;
using System.Globalization;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using NORVOVEX.CSP.Setup.Properties;
using static NORVOVEX.CSP.Setup.Utils;

namespace NORVOVEX.CSP.Setup
{
    internal static class Program
    {
        [DllImport("kernel32.dll", SetLastError = true)]
        static extern bool FreeConsole();

        /// <summary>
        /// Windows Forms and the clipboard used by the requirement dialogs need a single-threaded
        /// apartment.
        /// </summary>
        [STAThread]
        static void Main(string[] arguments)
        {
            AppDomain.CurrentDomain.UnhandledException += CurrentDomainOnUnhandledException;
            AppDomain.CurrentDomain.AssemblyResolve += CurrentDomainOnAssemblyResolve;
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

            Options.InitializeOptions();
            var args = new ArgsCollection(arguments);
            // Each step returns the collection it received or a reduced one, which is passed on,
            // so the language option is removed before Options.Parse sees the arguments.
            args = ParseLanguageOption(args);
            args = Options.Parse(args);
            Options.Validate();
            Utils.Initialize();

            if (Options.GUISetup)
            {
                FreeConsole();
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);

                var shell = new Shell();
                // The work starts on the first Shown event, so Run executes on the UI thread with
                // the window visible; Application.Run returns when the shell closes.
                shell.Shown += (b, e) => shell.Run(args);
                Application.Run(shell);
            }
            else
            {
                new CommandLineSetup(args).Run();
            }

            Utils.Exit();
        }

        private static ArgsCollection ParseLanguageOption(ArgsCollection args)
        {
            // The invariant UI culture makes resource lookups use the default resources; the
            // option is then dropped from the arguments.
            if (args.HasOption("-nolanguage"))
            {
                Thread.CurrentThread.CurrentUICulture = CultureInfo.InvariantCulture;
                args = args.SkipOption("-nolanguage");
            }

            return args;
        }

        private static void CurrentDomainOnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // The exception is logged and, in windowed mode, also shown in a message box; the
            // handler does not keep the process from ending.
            var exception = (Exception)e.ExceptionObject;
            Utils.Log(exception);
            if (Options.GUISetup)
            {
                MessageBox.Show(exception.ToString(), Resources.Program_UnexpectedSetupError);
            }
        }

        private static Assembly CurrentDomainOnAssemblyResolve(object sender, ResolveEventArgs args)
        {
            var look = new AssemblyName(args.Name);
            // For example, assembly Foo with culture de-DE is looked up as the resource
            // <namespace>.Translations.de_DE.Foo.dll, with every hyphen in the name turned into an
            // underscore.
            var resource = (typeof(Program).Namespace + ".Translations." + look.CultureInfo.Name + "." + look.Name + ".dll").Replace('-', '_');

            using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resource))
            {
                if (stream == null)
                {
                    return null;
                }

                byte[] bytes = new byte[stream.Length];
                stream.Read(bytes, 0, bytes.Length);

                return Assembly.Load(bytes);
            }
        }
    }
}
