// Stand-in for Microsoft.Shell.SingleInstance<T> / ISingleInstanceApp (the WPF single-instance sample file).
// Own code: a named mutex marks the first copy; a later copy sends its command line over a named pipe
// and the first copy hands it to the application on its UI thread.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Windows;

namespace Microsoft.Shell
{
    /// <summary>The application told about a later launch.</summary>
    public interface ISingleInstanceApp
    {
        bool SignalExternalCommandLineArgs(IList<string> args);
    }

    public static class SingleInstance<TApplication> where TApplication : Application, ISingleInstanceApp
    {
        static Mutex g_Mutex;
        static string g_PipeName;
        static Thread g_Listener;
        static volatile bool g_Closing;

        /// <summary>
        /// True for the first copy (per user) of the name; a later copy passes its arguments to the first
        /// and gets false.
        /// </summary>
        public static bool InitializeAsFirstInstance(string uniqueName)
        {
            string name = uniqueName + ":" + Environment.UserName;
            g_PipeName = name.Replace('\\', '_');

            bool created;
            g_Mutex = new Mutex(true, name, out created);

            if (!created)
            {
                g_Mutex.Dispose();
                g_Mutex = null;
                _signal_first_instance(Environment.GetCommandLineArgs());
                return false;
            }

            g_Listener = new Thread(_listen) { IsBackground = true, Name = "SingleInstance" };
            g_Listener.Start();
            return true;
        }

        /// <summary>Releases the name so the next launch is a first copy again.</summary>
        public static void Cleanup()
        {
            g_Closing = true;

            if (g_Listener != null)
            {
                // wakes the listener waiting for a connection
                _signal_first_instance(new string[0]);
                g_Listener.Join(1000);
                g_Listener = null;
            }

            if (g_Mutex != null)
            {
                g_Mutex.ReleaseMutex();
                g_Mutex.Dispose();
                g_Mutex = null;
            }
        }

        static void _signal_first_instance(string[] args)
        {
            try
            {
                using (var client = new NamedPipeClientStream(".", g_PipeName, PipeDirection.Out))
                {
                    client.Connect(2000);
                    using (var writer = new StreamWriter(client))
                    {
                        foreach (string a in args)
                            writer.WriteLine(a);
                    }
                }
            }
            catch (TimeoutException)
            {
            }
            catch (IOException)
            {
            }
        }

        static void _listen()
        {
            while (!g_Closing)
            {
                var args = new List<string>();
                using (var server = new NamedPipeServerStream(g_PipeName, PipeDirection.In))
                {
                    server.WaitForConnection();
                    using (var reader = new StreamReader(server))
                    {
                        string line;
                        while ((line = reader.ReadLine()) != null)
                            args.Add(line);
                    }
                }

                if (g_Closing)
                    break;

                Application app = Application.Current;
                if (app != null)
                    app.Dispatcher.BeginInvoke((Action)(() => ((TApplication)app).SignalExternalCommandLineArgs(args)));
            }
        }
    }
}
