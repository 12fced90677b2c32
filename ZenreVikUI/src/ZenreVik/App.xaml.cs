/*
 * Starts the WPF app only when no other instance has claimed the single-instance name. It then
 * shows a splash screen, runs the app, and releases that claim once the run loop returns.
 * ManagerService is configured and started on startup and shut down on exit. Unhandled exceptions
 * in the domain and failures during shutdown share one handler. That handler writes a UTF-8 crash
 * report under the data directory, shows a message box and ends the process.
 */
#region

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;
using System.Windows;
using Microsoft.Shell;
using Microsoft.Win32;
using MessageBox = System.Windows.MessageBox;

#endregion

namespace ZenreVik
{
    /// <summary>
    ///     App.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class App : Application, ISingleInstanceApp
    {
        [STAThread]
        public static void Main()
        {
            // A later launch gets false here, skips everything below and leaves Main without
            // creating an App.
            if (SingleInstance<App>.InitializeAsFirstInstance("AdvancedJumpList"))
            {
                // Hooked before the splash, Init and Run, so failures in any of them reach the
                // crash report together with their IsTerminating flag.
                AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

                // Show splash screen
                var splash = new SplashScreen("AppData/images/SplashScreen.png");
                // Passing true lets the splash close itself once the application's first window
                // has loaded.
                splash.Show(true);

                var app = new App();
                // Init has to come before Run so that InitializeComponent loads App.xaml before
                // the message loop starts.
                app.Init();
                app.Run();

                // Inform the mutex. Otherwise, one Host remains after exit process. 
                SingleInstance<App>.Cleanup();
            }
        }

        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            _show_exception((Exception)e.ExceptionObject, e.IsTerminating);
        }

        public void Init()
        {
            InitializeComponent();
        }


        /// <summary>
        /// The args are never read. Every process with this process's name, the current one
        /// included, is brought forward and restored, and the result is always true.
        /// </summary>
        public bool SignalExternalCommandLineArgs(IList<string> args)
        {
            // set focus current process               
            var currentProcess = Process.GetCurrentProcess();
            var runningProcess =
                Process.GetProcessesByName(currentProcess.ProcessName);
            foreach (var process in runningProcess)
            {
                NativeMethods.SetForegroundWindow(process.MainWindowHandle);
                // Restore (9) un-minimizes the window after SetForegroundWindow has tried to bring
                // it to the front.
                NativeMethods.ShowWindow(process.MainWindowHandle,
                    WindowShowStyle.Restore);
            }

            // 처리결과 리턴
            return true;
        }


        protected override void OnStartup(StartupEventArgs e)
        {
            // Configure runs before StartUp, and both run before base.OnStartup raises Startup, so
            // the services are ready before any window is created.
            ManagerService.Configure();
            ManagerService.StartUp();
            base.OnStartup(e);
        }

        protected override void OnExit(ExitEventArgs e)
        {
            try
            {
                ManagerService.ShutDown();
            }
            catch (Exception ex)
            {
                // A null terminating flag makes the report label this case
                // ApplicationThreadException rather than a terminating or non-terminating domain
                // exception.
                _show_exception(ex, null);
            }
        }

        private static void _show_exception(Exception exception, bool? terminating)
        {
            // An exception whose stack passes through Window.WmClose ends the process at once with
            // exit code 1, with no report and no message box.
            if (exception != null &&
                exception.StackTrace.Contains("System.Windows.Window.WmClose()"))
            {
                Environment.Exit(1);
            }

            // The report folder is created on demand, and the file name carries the local time to
            // the second.
            var report_dir = Path.Combine(ManagerService.Settings.DataDir, "report");
            if (!Directory.Exists(report_dir)) Directory.CreateDirectory(report_dir);
            var crash_report_fname = Path.Combine(report_dir,
                "ErrorReport-" + DateTime.Now.ToString("yyyyMMdd-HHmmss") + ".txt");

            using (TextWriter writer = new StreamWriter(crash_report_fname, false, Encoding.UTF8))
            {
                writer.WriteLine(ManagerService.Settings.Version + "(" + ManagerService.Settings.ProductName + ")");
                writer.WriteLine(Environment.OSVersion.VersionString);

                try
                {
                    // Each subkey name under the NDP key is written as one installed .NET version.
                    // Only a SecurityException is caught, and it is recorded as an unknown
                    // version.
                    using (var ndpKey =
                        Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP"))
                    {
                        foreach (var versionKeyName in ndpKey.GetSubKeyNames())
                            writer.WriteLine(".NET " + versionKeyName);
                    }
                }
                catch (SecurityException)
                {
                    writer.WriteLine(".NET unknown version");
                }

                if (terminating.HasValue)
                    writer.WriteLine("Exception is " + (terminating.Value ? string.Empty : "not") +
                                     " Terminating.");
                else
                    writer.WriteLine("ApplicationThreadException");
                if (exception == null)
                {
                    writer.WriteLine(exception.ToString());
                }
                else
                {
                    // Message, stack trace and inner exception each get their own labelled
                    // section, so the report can be read without a debugger.
                    writer.WriteLine("== Exception.Message ==");
                    writer.WriteLine(exception.Message);
                    writer.WriteLine("== Exception.StackTrace ==");
                    writer.WriteLine(exception.StackTrace);
                    writer.WriteLine("== Exception.InnerException ==");
                    writer.WriteLine(exception.InnerException);
                    writer.WriteLine("-- Exception.End --");
                }
            }

            {
                // The message points the user at the report just written. Exit(-1) follows, so
                // this path never returns to the caller.
                var message = string.Format("{0} will be terminated.\r\n\r\nPlease see problem details at:\r\n\r\n {1}",
                    ManagerService.Settings.ProductName, crash_report_fname);

                var caption =
                    string.Format("{0} has some problem.", ManagerService.Settings.ProductName);

                MessageBox.Show(message, caption, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                Environment.Exit(-1);
            }
        }

        /// <summary>
        /// user32 imports used only by SignalExternalCommandLineArgs to raise and restore running
        /// windows.
        /// </summary>
        private static class NativeMethods
        {
            [DllImport("user32.dll")]
            [return: MarshalAs(UnmanagedType.Bool)]
            internal static extern bool SetForegroundWindow(IntPtr hWnd);

            [DllImport("user32.dll")]
            [return: MarshalAs(UnmanagedType.Bool)]
            internal static extern bool ShowWindow(IntPtr hWnd, WindowShowStyle nCmdShow);
        }

        /// <summary>
        /// The values follow the Win32 ShowWindow command codes, so Maximize and ShowMaximized both
        /// equal 3.
        /// </summary>
        internal enum WindowShowStyle : uint
        {
            Hide = 0,
            ShowNormal = 1,
            ShowMinimized = 2,
            ShowMaximized = 3,
            Maximize = 3,
            ShowNormalNoActivate = 4,
            Show = 5,
            Minimize = 6,
            ShowMinNoActivate = 7,
            ShowNoActivate = 8,
            Restore = 9,
            ShowDefault = 10,
            ForceMinimized = 11
        }
    }
}
