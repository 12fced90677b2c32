using System;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;

namespace ZenreVik.Tests.EntryHost
{
    /// <summary>
    /// Started by the tests as a process from the test output folder, so that the entry assembly
    /// (title and embedded SignConfig.xml) and Application.StartupPath are what Settings expects of
    /// ZenreVik.exe. The argument is a file holding a serialized parameterless delegate (a static
    /// lambda of a test) to run; a failure is written to stderr with exit code 1.
    /// </summary>
    static class Program
    {
        static void Main(string[] args)
        {
            int code = 0;
            if (args.Length == 1)
            {
                try
                {
                    Delegate action;
                    using (var f = File.OpenRead(args[0]))
                        action = (Delegate)new BinaryFormatter().Deserialize(f);
                    action.DynamicInvoke();
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine(e is TargetInvocationException ? e.InnerException : e);
                    code = 1;
                }
            }
            // Background threads the scenario left running do not keep the process alive.
            Environment.Exit(code);
        }
    }
}
