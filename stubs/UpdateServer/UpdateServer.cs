// Stand-in for the product's update server (the UpdateServerURL setting). It serves the files of
// one folder over plain HTTP GET on 127.0.0.1 only: the update XML and the .msi it names.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace UpdateServer
{
    public class FileServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _root;
        private Thread _thread;

        public int Port { get; private set; }
        public string BaseUrl { get { return "http://127.0.0.1:" + Port + "/"; } }

        /// <param name="root">Folder whose files are served; URL paths map to paths below it.</param>
        /// <param name="port">Port on 127.0.0.1; 0 picks a free one.</param>
        public FileServer(string root, int port = 0)
        {
            _root = Path.GetFullPath(root);
            Port = port > 0 ? port : FreePort();
            _listener.Prefixes.Add(BaseUrl);
        }

        public void Start()
        {
            _listener.Start();
            _thread = new Thread(Serve) { IsBackground = true };
            _thread.Start();
        }

        public void Dispose()
        {
            try { _listener.Stop(); _listener.Close(); } catch (ObjectDisposedException) { }
        }

        private static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = _listener.GetContext(); }
                catch (Exception) { return; }
                try { Answer(ctx); }
                catch (Exception) { }
                finally { ctx.Response.Close(); }
            }
        }

        private void Answer(HttpListenerContext ctx)
        {
            string rel = Uri.UnescapeDataString(ctx.Request.Url.AbsolutePath).TrimStart('/');
            string path = Path.GetFullPath(Path.Combine(_root, rel.Replace('/', Path.DirectorySeparatorChar)));
            if (ctx.Request.HttpMethod != "GET" || !path.StartsWith(_root, StringComparison.Ordinal) || !File.Exists(path))
            {
                ctx.Response.StatusCode = 404;
                return;
            }
            byte[] data = File.ReadAllBytes(path);
            ctx.Response.StatusCode = 200;
            ctx.Response.ContentType = path.EndsWith(".xml", StringComparison.OrdinalIgnoreCase) ? "text/xml" : "application/octet-stream";
            ctx.Response.ContentLength64 = data.Length;
            ctx.Response.OutputStream.Write(data, 0, data.Length);
        }
    }

    public static class Program
    {
        /// <summary>UpdateServer [folder] [port]: serves folder (default: www next to the exe) on 127.0.0.1:port (default 8087).</summary>
        public static int Main(string[] args)
        {
            string root = args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "www");
            int port = args.Length > 1 ? int.Parse(args[1]) : 8087;
            using (var server = new FileServer(root, port))
            {
                server.Start();
                Console.WriteLine("Update server stand-in: {0} serving {1}; press Enter to stop.", server.BaseUrl, root);
                if (Console.ReadLine() == null)
                    Thread.Sleep(Timeout.Infinite);   // no console: run until killed
            }
            return 0;
        }
    }
}
