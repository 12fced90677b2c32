// Stand-in for the signage web service and its file-upload host (the cloud service weblib talks to).
// Usage: SignageWebService <port> [<playerGuid>:<pairingCode> ...]
// Listens on http://127.0.0.1:<port>/ only; each uuid:code is a player waiting to be paired.
using System;

namespace SignageWebService
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port;
            if (args.Length < 1 || !int.TryParse(args[0], out port))
            {
                Console.Error.WriteLine("usage: SignageWebService <port> [<playerGuid>:<pairingCode> ...]");
                return 1;
            }
            using (var server = new SignageServer())
            {
                for (int i = 1; i < args.Length; i++)
                {
                    var p = args[i].Split(':');
                    server.AddDevice(Guid.Parse(p[0]), p[1]);
                }
                server.Start(port);
                Console.WriteLine("Signage web service stand-in on http://127.0.0.1:" + port + "/ (Enter stops it)");
                if (Console.ReadLine() == null)
                    System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);   // no console: run until killed
            }
            return 0;
        }
    }
}
